/*
 * Ui owns one STA thread running a WinForms message loop, and every test body runs on it. Session
 * builds the note list module on that thread against a new ClientImpl read from TestData.xml.
 * Tests call Ui.Run, create a Session inside it, drive the module through the Session helpers, and
 * rely on WaitFor and Settle to pump messages until loads and posted work finish. Modal dialogs
 * block the test's code until they close, so Answer starts a timer before the action that opens
 * them. Many helpers reach private fields by reflection, so renaming those fields breaks the
 * harness.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Access.Event;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Client.Framework.Note.Action.EventArgs;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.ServerCluster.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELDEBEX.Tests
{
    /// <summary>
    /// Runs the tests on one UI thread with a message loop, as the program runs.
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// Created once, on first use of Ui; every Run marshals onto the thread that owns this
        /// control.
        /// </summary>
        private static readonly Control s_invoker = Start();
        /// <summary>
        /// The running answer timer; a new Answer call disposes the previous one, so two queues
        /// never click at once.
        /// </summary>
        private static System.Windows.Forms.Timer s_answer;

        private static Control Start()
        {
            // Each run gets its own config file in a new temp folder, so list settings do not
            // carry over from earlier runs.
            ItemList.ConfigFile = Path.Combine(Path.GetTempPath(), "PELDEBEX-tests-" + Guid.NewGuid().ToString("N"), "ItemList.xml");
            Control invoker = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            // The control is created on the new thread so that thread owns its handle; ready makes
            // Start wait until the control exists.
            Thread thread = new Thread(() =>
            {
                LanguageService.SetLanguage("en");
                invoker = new Control();
                invoker.CreateControl();
                ready.Set();
                // Application.Run without a form keeps the loop going until the process ends; the
                // thread is a background thread, so it does not hold the process open.
                Application.Run();
            });
            thread.IsBackground = true;
            // STA is needed for the clipboard and drag-and-drop calls the tests make.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            return invoker;
        }

        public static void Run(Action action)
        {
            Exception error = null;
            // Invoke blocks until the action finishes on the UI thread; an exception is caught
            // there and rethrown here with its original stack, so xUnit reports the real failure.
            s_invoker.Invoke(new MethodInvoker(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            }));
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Gives up after ten seconds with a TimeoutException; each turn pumps messages so that
            // work queued on this same thread can complete.
            DateTime deadline = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.Now > deadline) throw new TimeoutException();
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Pumps messages for a while, so that posted work runs.
        /// </summary>
        public static void Settle()
        {
            // Twenty rounds of pumping with 10 ms sleeps, about 200 ms in all.
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Answers the next dialogs, newest first, by clicking the buttons in turn; a step "=text"
        /// types the text into the dialog's text box. Keeps each answered dialog's caption and message
        /// (for a typed step, the text the box held).
        /// </summary>
        public static List<string> Answer(params string[] steps)
        {
            List<string> texts = new List<string>();
            Queue<string> pending = new Queue<string>(steps);
            // Disposing an earlier timer drops any of its steps still unanswered.
            if (s_answer != null) s_answer.Dispose();
            System.Windows.Forms.Timer timer = s_answer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += delegate
            {
                // Once every step is used, the timer disposes itself.
                if (pending.Count == 0) { timer.Dispose(); return; }
                // OpenForms lists forms in opening order; reversing it tries the newest form
                // first, so a message box over another dialog is answered before the one beneath
                // it.
                foreach (Form form in Application.OpenForms.Cast<Form>().Reverse().ToList())
                {
                    if (pending.Peek().StartsWith("="))
                    {
                        TextBox box = Controls(form).OfType<TextBox>().FirstOrDefault();
                        // Forms without a text box are skipped; if none has one, the step waits
                        // for a later tick.
                        if (box == null) continue;
                        texts.Add(form.Text + "|" + box.Text);
                        // The old text is recorded before it is replaced, which is how a test
                        // reads a saved comment.
                        box.Text = pending.Dequeue().Substring(1);
                        break;
                    }
                    // Captions are compared with ampersands removed, so "&Yes" matches "Yes";
                    // hidden buttons are ignored.
                    Button button = Controls(form).OfType<Button>().FirstOrDefault(b => b.Visible && b.Text.Replace("&", "") == pending.Peek());
                    if (button == null) continue;
                    // msgbox_text is read only when the form declares that field; other forms
                    // record an empty message after the bar.
                    FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    texts.Add(form.Text + "|" + (message == null ? "" : message.GetValue(form)));
                    pending.Dequeue();
                    // Each tick answers at most one step, giving the next dialog a tick's time to
                    // open.
                    button.PerformClick();
                    break;
                }
            };
            timer.Start();
            return texts;
        }

        public static IEnumerable<Control> Controls(Control parent)
        {
            // Depth first, each control before its children, so nested toolbars and text boxes are
            // found.
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in Controls(child))
                    yield return grandChild;
            }
        }

        public static T Field<T>(object target, string name)
        {
            // Only the runtime type's own non-public instance fields are searched; a private field
            // declared on a base class is not found this way.
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }
    }

    /// <summary>
    /// The program as it starts: the server stand-in on the test data, a signed-in user, a main
    /// form holding the note list module.
    /// </summary>
    public class Session : IDisposable
    {
        /// <summary>
        /// Ids are built by Id from short suffixes, so the test data and assertions can name them
        /// by these endings.
        /// </summary>
        public static readonly Guid Alice = Id("a1"), Bob = Id("a2");
        public static readonly Guid Folder = Id("f1"), Acme = Id("c1"), Other = Id("c2"), Ann = Id("d1"), Tom = Id("d2");
        public static readonly Guid ClosedProject = Id("e1"), OpenProject = Id("e2"), AnnInClosed = Id("d3"), AnnInOpen = Id("d4");
        public static readonly Guid Plan = Id("1"), Call = Id("2"), Draft = Id("3"), Brief = Id("4");

        public readonly ClientImpl Server;
        public readonly Form Form;
        public readonly IModule Module;

        public Session(string user = "alice")
        {
            // Each session gets a new ClientImpl built from the XML next to the test assembly.
            Server = new ClientImpl(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData.xml"));
            // The login result becomes the global user id the module reads.
            PELDEBEX.Client.Global.Global.LoginUserId = Server.Login(user);
            ServerProvider.Server = Server;
            ClientEvent.InstanceOf().IfConnected = ConnectionStatus.READY;
            ItemList.Note.DateValue = new PELDEBEX.Client.Framework.DateBrowser.EventArgs.DateBrowserValue();
            ItemList.Note.ShowPreview = false;
            // Clearing the clipboard makes every session start with nothing to paste.
            Clipboard.Clear();
            Form = new Form { Width = 900, Height = 600 };
            // The module looks for its main form in the global FrmMain.
            PELDEBEX.Client.Global.Global.FrmMain = Form;
            Module = ModuleInfoCollection.InstanceOf()["Note.ListPanel.Modules.ctrlNoteList"].CreateModule(Form);
            Module.ShowUI(false, Form);
            Form.Show();
        }

        public static Guid Id(string suffix)
        {
            // Pads the suffix with zeros to the twelve hex digits of the last Guid group: "c1"
            // gives 00000000-0000-0000-0000-0000000000c1; a suffix that is not hexadecimal, or
            // longer than twelve characters, makes the Guid constructor throw.
            return new Guid("00000000-0000-0000-0000-" + suffix.PadLeft(12, '0'));
        }

        public ctrlBaseTreeList<NewNoteEventArgs> List
        {
            get { return Ui.Field<ctrlBaseTreeList<NewNoteEventArgs>>(Module, "m_lvwList"); }
        }

        public static MultiEntityArgs Args(EntityType type, Guid id, EntityType parentType, Guid parentId,
            EntityRelationType relation = EntityRelationType.None)
        {
            // Both entities are resolved through CommonDB, so the ids must exist in the loaded
            // data.
            return new MultiEntityArgs(new[] { CommonDB.GetEntityItem(new EntityBase(type, id)) },
                CommonDB.GetEntityItem(new EntityBase(parentType, parentId)), relation);
        }

        /// <summary>
        /// Loads the entity's notes as the main window does, and waits for them.
        /// </summary>
        public void Load(MultiEntityArgs args)
        {
            Module.PerformAction("Note.ListPanel.SupportedKeys.Load", this, args);
            // Waits for the query worker to finish, then Settle lets the posted results fill the
            // list.
            Ui.WaitFor(() => !Ui.Field<PELDEBEX.Library.BaseWorker.QueryWorker<NewNoteEventArgs>>(Module, "m_queryWorker").InProgress);
            Ui.Settle();
        }

        public DataGridView Grid
        {
            // m_grid is looked up on the TreeList type, where it is declared, since the list's own
            // type would not find a private base field.
            get { return (DataGridView)typeof(DevExpress.XtraTreeList.TreeList).GetField("m_grid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(List); }
        }

        public T Field<T>(string name)
        {
            return Ui.Field<T>(Module, name);
        }

        public NewNoteEventArgs Note(string subject)
        {
            // Walks the rows in view order and returns the first note with that subject; First
            // throws if none matches.
            return ((DataTable)List.DataSource).DefaultView.Cast<DataRowView>().Select(r => List.FindArgs((string)r["UID"])).First(a => a.Note.Subject == subject);
        }

        /// <summary>
        /// Selects the rows of the subjects, the first focused, as a click and shift-clicks do.
        /// </summary>
        public void Select(params string[] subjects)
        {
            List<string> shown = Subjects();
            // Setting CurrentCell makes the first subject the focused row; ClearSelection then
            // drops the selection that this move made, before each named row is selected.
            Grid.CurrentCell = Grid.Rows[shown.IndexOf(subjects[0])].Cells["Subject"];
            Grid.ClearSelection();
            foreach (string subject in subjects)
                Grid.Rows[shown.IndexOf(subject)].Selected = true;
            Ui.Settle();
        }

        /// <summary>
        /// Clicks the toolbar item, or with ifContext the context menu item, of that caption.
        /// </summary>
        public void Click(string caption, bool ifContext = false)
        {
            // The first ToolStrip that is not a dropdown is taken as the toolbar.
            ToolStripItemCollection items = ifContext ? List.ContextMenuStrip.Items
                : Ui.Controls((Control)Module).OfType<ToolStrip>().First(s => !(s is ToolStripDropDown)).Items;
            // The menu is opened at 10,10 over the list before the click and closed after it, as a
            // user would do.
            if (ifContext) List.ContextMenuStrip.Show(List, 10, 10);
            items.Cast<ToolStripItem>().First(i => i.Text.Replace("&", "") == caption).PerformClick();
            if (ifContext) List.ContextMenuStrip.Close();
            Ui.Settle();
        }

        /// <summary>
        /// The subjects in the order the list shows them.
        /// </summary>
        public List<string> Subjects()
        {
            return ((DataTable)List.DataSource).DefaultView.Cast<DataRowView>().Select(r => (string)r["Subject"]).ToList();
        }

        /// <summary>
        /// Gives the note on the server another text.
        /// </summary>
        public void SetText(Guid noteId, string text)
        {
            // Reaches the private Notes list of MemoryServer and sets the private Text field of
            // the note with that id; Find returns null if there is none.
            List<PELDEBEX.ServerCluster.Note.Note> notes = (List<PELDEBEX.ServerCluster.Note.Note>)typeof(PELDEBEX.ServerCluster.MemoryServer)
                .GetField("Notes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Server);
            typeof(PELDEBEX.ServerCluster.Note.Note).GetField("Text", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(notes.Find(n => n.Id == noteId), text);
        }

        public static void Raise(string key, EventArgs e)
        {
            // The event is raised on the default module with a null sender, so every module
            // handling that key receives it.
            ModuleInfoCollection.DefaultModule.RaiseSupportedEvent(key, null, e);
        }

        public static Session Loaded(string user = "alice")
        {
            Session session = new Session(user);
            session.Load(Args(EntityType.Company, Acme, EntityType.Folder, Folder));
            return session;
        }

        public object Cell(string subject, string column)
        {
            // Rows.Find searches by the table's primary key, given here as the note's UID.
            return ((DataTable)List.DataSource).Rows.Find(Note(subject).UID)[column];
        }

        public void Dispose()
        {
            // OpenForms is copied to a list first, because disposing a form removes it from the
            // collection during the loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
        }
    }
}
