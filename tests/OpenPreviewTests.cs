/*
 * Runs opening, viewing and previewing notes in the list module, and its handling of note update
 * events, on the UI thread through Ui.Run. Editor finds the note window by its subject title, and
 * Viewer finds the preview pane's text box. Tests act as the user through posted key messages,
 * Session.Select and Session.Click. They set up server-side conditions such as deleted items,
 * changed text or a progress callback, and let Ui.Answer reply to message boxes. Updated and the
 * UpdateNote test raise events through the default module, the same path other modules use to tell
 * the list that a note changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Default.Types;
using PELDEBEX.Client.Framework.Note.Action.EventArgs;
using PELDEBEX.ServerCluster.Common;
using Xunit;

namespace PELDEBEX.Tests
{
    /// <summary>
    /// Opening notes, the preview pane and the note update handlers.
    /// </summary>
    public class OpenPreviewTests
    {
        /// <summary>
        /// Waits until a window titled with the subject is open, then returns its only TextBox.
        /// Single throws if that window has no text box or more than one.
        /// </summary>
        private static TextBox Editor(string subject)
        {
            Ui.WaitFor(() => Application.OpenForms.Cast<Form>().Any(f => f.Text == subject));
            return Ui.Controls(Application.OpenForms.Cast<Form>().First(f => f.Text == subject)).OfType<TextBox>().Single();
        }

        private static TextBox Viewer(Session session)
        {
            // The preview module m_modNotePreview must contain exactly one TextBox.
            return Ui.Controls(session.Field<Control>("m_modNotePreview")).OfType<TextBox>().Single();
        }

        [Fact]
        public void Enter_ChecksOutAndOpensEachNote_ReadOnlyWhenAnotherUserHoldsIt()
        {
            Ui.Run(() =>
            {
                using (Session session = Session.Loaded())
                {
                    session.Select("Call", "Plan");
                    // Enter as the keyboard sends it, through the message loop: WM_KEYDOWN to the grid.
                    MethodInfo post = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethods(BindingFlags.Static | BindingFlags.NonPublic)
                        .First(m => m.Name == "PostMessage" && m.GetParameters().Length == 4);
                    // PostMessage is found by reflection on the non-public XplatUI type. Its
                    // message argument is built from the enum type of the method's second
                    // parameter.
                    post.Invoke(null, new object[] { session.Grid.Handle, Enum.ToObject(post.GetParameters()[1].ParameterType, 0x100), (IntPtr)Keys.Enter, IntPtr.Zero });
                    // Opening checks each note out: Plan opens editable for alice, while Call
                    // opens read-only because another user holds it.
                    Assert.Equal("Plan text", Editor("Plan").Text);
                    Assert.False(Editor("Plan").ReadOnly);
                    Assert.Equal("Call text", Editor("Call").Text);
                    Assert.True(Editor("Call").ReadOnly);
                    // Both rows stay selected in grid order after opening.
                    Assert.Equal(new[] { "Call", "Plan" }, session.List.SelectionArgs.Select(a => a.Note.Subject));
                    // The checkout appears both in the row's CheckedOut cell and on the server's
                    // NoteDB.
                    Assert.Equal("alice", session.Cell("Plan", "CheckedOut"));
                    Assert.Equal(Session.Alice, session.Server.NoteDB.CheckOut(Session.Plan));
                }
            });
        }

        [Fact]
        public void View_ShowsOpenFailedWhenTheNoteIsGone()
        {
            Ui.Run(() =>
            {
                using (Session session = Session.Loaded())
                {
                    // The note is deleted on the server after the list was loaded, so the row is
                    // still there but opening it fails.
                    session.Server.DeleteItem(ItemType.Note, Session.Draft);
                    session.Select("Draft");
                    // Ui.Answer replies OK to the next dialog and records it; the recorded string
                    // starts with "Open failed" and a '|' separator.
                    List<string> dialogs = Ui.Answer("OK");
                    session.Click("View", true);
                    Assert.StartsWith("Open failed|", dialogs.Single());
                }
            });
        }

        [Fact]
        public void View_CancelStopsTheRunningDownload()
        {
            Ui.Run(() =>
            {
                using (Session session = Session.Loaded())
                {
                    // The text is long enough to download in more than one chunk. After Cancel,
                    // exactly one progress callback has run and no Plan window opens.
                    session.SetText(Session.Plan, new string('x', 819200));
                    int chunks = 0;
                    session.Server.NoteDB.OnProgress += delegate
                    {
                        // At the first chunk the user clicks Cancel in the progress dialog.
                        if (chunks++ > 0) return;
                        // The progress dialog is taken to be the last open form. Invoke runs the
                        // click on that dialog's own thread.
                        Form dialog = Application.OpenForms.Cast<Form>().Last();
                        dialog.Invoke(new MethodInvoker(() => Ui.Controls(dialog).OfType<Button>().Single().PerformClick()));
                    };
                    session.Select("Plan");
                    session.Click("View");
                    Assert.Equal(1, chunks);
                    Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Text == "Plan");
                }
            });
        }

        [Fact]
        public void Preview_ShowsTheFocusedNote_FollowsTheFocus_AndIsSaved()
        {
            Ui.Run(() =>
            {
                using (Session session = Session.Loaded())
                {
                    // Turning the preview on shows the panel and saves ShowPreview in the config
                    // file, so a newly created module starts with the button down (checked at the
                    // end).
                    session.Select("Plan");
                    session.Click("Preview");
                    Assert.True(session.Field<Control>("m_pnlPreview").Visible);
                    Assert.Contains("<ShowPreview>true</ShowPreview>", File.ReadAllText(ItemList.ConfigFile));
                    Ui.WaitFor(() => Viewer(session).Text == "Plan text");
                    string planFile = session.Note("Plan").BinaryFilePath;

                    session.Select("Draft");
                    Ui.WaitFor(() => Viewer(session).Text == "Draft text");
                    // The server text changes after Plan was downloaded, but selecting Plan again
                    // still shows the old text and the same BinaryFilePath. The downloaded file is
                    // reused, not fetched again.
                    session.SetText(Session.Plan, "changed");
                    session.Select("Plan");
                    Ui.WaitFor(() => Viewer(session).Text == "Plan text");
                    Assert.Equal(planFile, session.Note("Plan").BinaryFilePath);

                    // After loading a different company, no note is focused, so the viewer is
                    // cleared.
                    session.Load(Session.Args(EntityType.Company, Session.Other, EntityType.Folder, Session.Folder));
                    Ui.WaitFor(() => Viewer(session).Text == "");

                    IModule next = ModuleInfoCollection.InstanceOf()["Note.ListPanel.Modules.ctrlNoteList"].CreateModule(session.Form);
                    Assert.True(Ui.Field<BarButtonItem>(next, "m_mnuPreview").Down);
                    ((Control)next).Dispose();
                }
            });
        }

        [Fact]
        public void Preview_ShowsTheProgressOfDownloadsOf50KiBOrMore()
        {
            Ui.Run(() =>
            {
                using (Session session = Session.Loaded())
                {
                    // Each line is 99 'x' characters plus a newline, 100 bytes in all. 512 lines
                    // give 51,200 bytes, which is 50 KiB, exactly the size at which progress
                    // starts to show.
                    session.SetText(Session.Plan, string.Concat(Enumerable.Repeat(new string('x', 99) + "\n", 512)));
                    session.Select("Draft");
                    session.Click("Preview");
                    Ui.WaitFor(() => Viewer(session).Text == "Draft text");
                    List<string> shown = new List<string>();
                    // The handler records every text the viewer takes, including the progress
                    // message shown before the note itself.
                    Viewer(session).TextChanged += (sender, e) => shown.Add(((TextBox)sender).Text);
                    session.Select("Plan");
                    Ui.WaitFor(() => Viewer(session).Text.Length > 50000);
                    Assert.Contains("Loading... 51,200 of 51,200 bytes", shown);
                    shown.Clear();
                    // "Brief text" is 10 bytes, far below the threshold, so no Loading message is
                    // recorded.
                    session.Select("Brief");
                    Ui.WaitFor(() => Viewer(session).Text == "Brief text");
                    Assert.DoesNotContain(shown, text => text.StartsWith("Loading"));
                }
            });
        }

        [Fact]
        public void Preview_ShowsPreviewFailedWhenTheDownloadFails()
        {
            Ui.Run(() =>
            {
                using (Session session = Session.Loaded())
                {
                    // Brief is deleted on the server. Previewing Plan first makes the pane visible
                    // and settled before Brief's download fails.
                    session.Server.DeleteItem(ItemType.Note, Session.Brief);
                    session.Select("Plan");
                    session.Click("Preview");
                    Ui.WaitFor(() => Viewer(session).Text == "Plan text");
                    List<string> dialogs = Ui.Answer("OK");
                    session.Select("Brief");
                    Ui.WaitFor(() => dialogs.Count == 1);
                    Assert.StartsWith("Preview failed|", dialogs[0]);
                }
            });
        }

        /// <summary>
        /// Raises ItemUpdated with a one-element array, as an updating module would.
        /// </summary>
        private static void Updated(ItemUpdatedType type, NewNoteEventArgs args)
        {
            ModuleInfoCollection.DefaultModule.RaiseSupportedEvent("Default.EventKeys.ItemUpdated", null,
                new ItemUpdatedEventArgs<NewNoteEventArgs>(type, new[] { args }));
        }

        [Fact]
        public void ItemUpdated_UpdatesTheRow_OrReloadsForANoteNotListedButRelated()
        {
            Ui.Run(() =>
            {
                using (Session session = Session.Loaded())
                {
                    NewNoteEventArgs draft = session.Note("Draft"), plan = session.Note("Plan"), call = session.Note("Call");
                    // A fresh args object sharing Draft's Note is enough: the update is applied to
                    // the row's own args object, draft.
                    NewNoteEventArgs update = new NewNoteEventArgs { Note = draft.Note, BinaryFilePath = "draft.txt" };
                    // A FILE update copies the file path to the row and marks the note read; READ
                    // and KNOWN then clear IsRead and IsKnown.
                    Updated(ItemUpdatedType.FILE, update);
                    Assert.Equal("draft.txt", draft.BinaryFilePath);
                    Assert.True(draft.IsRead);
                    Updated(ItemUpdatedType.READ, update);
                    Assert.False(draft.IsRead);
                    Updated(ItemUpdatedType.KNOWN, update);
                    Assert.False(draft.IsKnown);

                    // Loading contact Tom under a Client relation lists only Draft. An update for
                    // Call, which is not related to Tom, leaves the list unchanged.
                    session.Load(Session.Args(EntityType.Contact, Session.Tom, EntityType.Company, Session.Acme, EntityRelationType.Client));
                    // After Plan is linked to Tom on the server, a FILE update for Plan, which is
                    // not listed, reloads the list so that Plan appears.
                    session.Server.ItemRelationDB.Add(new ItemRelation(EntityType.Contact, Session.Tom, ItemType.Note, Session.Plan, ItemDirection.Incoming));
                    Updated(ItemUpdatedType.FILE, call);
                    Ui.Settle();
                    Assert.Equal(new[] { "Draft" }, session.Subjects());
                    Updated(ItemUpdatedType.FILE, plan);
                    Ui.WaitFor(() => session.Subjects().Count == 2);
                }
            });
        }

        [Fact]
        public void UpdateNote_DropsTheDownloadedFileAndUpdatesTheRow()
        {
            Ui.Run(() =>
            {
                using (Session session = Session.Loaded())
                {
                    session.Select("Plan");
                    session.Click("Preview");
                    Ui.WaitFor(() => Viewer(session).Text == "Plan text");
                    NewNoteEventArgs plan = session.Note("Plan");
                    string file = plan.BinaryFilePath;
                    // Setting the checkout to Bob and raising UpdateNote deletes the previewed
                    // file, clears its path and shows "bob" in the row's CheckedOut cell.
                    plan.Note.CheckoutUserId = Session.Bob;
                    ModuleInfoCollection.DefaultModule.RaiseSupportedEvent("Note.Action.EventKeys.UpdateNote", null, plan);
                    Assert.False(File.Exists(file));
                    Assert.Null(plan.BinaryFilePath);
                    Assert.Equal("bob", session.Cell("Plan", "CheckedOut"));
                }
            });
        }
    }
}
