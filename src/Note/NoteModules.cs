/*
 * Three modules that do note work when another module calls them by action key: ctrlNoteViewer
 * shows a note in a panel, NoteEditor opens a note in its own window, and NoteAction relates notes
 * to an entity on the server. Each registers its actions in its constructor. The viewer takes
 * Loading updates while a download runs, Load once BinaryFilePath names the downloaded file, and
 * Reset to clear.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.Base;
using PELDEBEX.Client.Framework.Note.Action.EventArgs;
using PELDEBEX.Client.Framework.Note.Editor.EventArgs;
using PELDEBEX.Client.Framework.Note.Viewer.EventArgs;
using PELDEBEX.Client.Language;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Client.Note.Viewer
{
    /// <summary>
    /// Shows a note's subject and text.
    /// </summary>
    [Module("Note.Viewer.Modules.ctrlNoteViewer")]
    public class ctrlNoteViewer : BaseUserControl
    {
        private readonly Label m_lblSubject = new Label();
        private readonly TextBox m_txtNote = new TextBox();

        public ctrlNoteViewer()
        {
            m_lblSubject.Dock = DockStyle.Top;
            m_lblSubject.Font = new Font(Font, FontStyle.Bold);
            m_txtNote.Dock = DockStyle.Fill;
            m_txtNote.Multiline = true;
            m_txtNote.ReadOnly = true;
            m_txtNote.ScrollBars = ScrollBars.Vertical;
            // The fill box is added before the top label because WinForms docks the later-added
            // control first; this way the label takes the top strip and the text box the rest.
            Controls.Add(m_txtNote);
            Controls.Add(m_lblSubject);
            RegisterHandlers();
        }

        public override void RegisterHandlers()
        {
            AddSupportedAction("Note.Viewer.SupportedKeys.Load", OnLoad);
            AddSupportedAction("Note.Viewer.SupportedKeys.Loading", OnLoading);
            AddSupportedAction("Note.Viewer.SupportedKeys.Reset", OnReset);
        }

        /// <summary>
        /// Shows the text of the note's downloaded file.
        /// </summary>
        private EventArgs OnLoad(string key, object sender, EventArgs e)
        {
            NewNoteEventArgs args = (NewNoteEventArgs)e;
            m_lblSubject.Text = args.Note.Subject;
            // Reads the file synchronously; a missing file or a null path throws here.
            m_txtNote.Text = File.ReadAllText(args.BinaryFilePath);
            return null;
        }

        private EventArgs OnLoading(string key, object sender, EventArgs e)
        {
            LoadingNoteEventArgs args = (LoadingNoteEventArgs)e;
            m_lblSubject.Text = args.Subject;
            // Current and Total fill the first two places of the localized text.
            m_txtNote.Text = string.Format(LanguageService.GetString("Note.Viewer.Loading"), args.Current, args.Total);
            return null;
        }

        private EventArgs OnReset(string key, object sender, EventArgs e)
        {
            // The chained assignment empties both controls.
            m_lblSubject.Text = m_txtNote.Text = string.Empty;
            return null;
        }
    }
}

namespace PELDEBEX.Client.Note.Editor
{
    /// <summary>
    /// Opens notes in windows of their own.
    /// </summary>
    [Module("Note.Editor.Modules.NoteEditor")]
    public class NoteEditor : BaseUserControl
    {
        public NoteEditor()
        {
            RegisterHandlers();
        }

        public override void RegisterHandlers()
        {
            AddSupportedAction("Note.Editor.SupportedKeys.ViewNote", OnViewNote);
        }

        /// <summary>
        /// A window with the note file's text, titled with the subject; read-only when the args say so.
        /// </summary>
        private EventArgs OnViewNote(string key, object sender, EventArgs e)
        {
            ViewNoteArgs args = (ViewNoteArgs)e;
            // Each call opens another window; nothing writes the text back to the file, so edits
            // in an editable window are lost when it closes.
            Form form = new Form();
            form.Text = args.Subject;
            form.Size = new Size(600, 400);
            TextBox text = new TextBox();
            text.Dock = DockStyle.Fill;
            text.Multiline = true;
            text.ScrollBars = ScrollBars.Both;
            text.ReadOnly = args.ReadOnly;
            text.Text = File.ReadAllText(args.FilePath);
            form.Controls.Add(text);
            // Owned by the main form, so it stays above it and closes with it.
            form.Show(Global.Global.FrmMain);
            return null;
        }
    }
}

namespace PELDEBEX.Client.Note.Action
{
    /// <summary>
    /// Actions on notes that other modules ask for.
    /// </summary>
    [Module("Note.Action.Modules.NoteAction")]
    public class NoteAction : BaseUserControl
    {
        public NoteAction()
        {
            RegisterHandlers();
        }

        public override void RegisterHandlers()
        {
            AddSupportedAction("Note.Action.SupportedKeys.Associate", OnAssociate);
        }

        /// <summary>
        /// Relates each note to the entity and raises NewNote for it.
        /// </summary>
        private EventArgs OnAssociate(string key, object sender, EventArgs e)
        {
            AssociateEventArgs args = (AssociateEventArgs)e;
            foreach (NewNoteEventArgs note in args.Items)
            {
                // The relation is stored before NewNote is raised, so listeners already find it on
                // the server; if one add throws, the notes before it stay related. The direction
                // comes from the note's owner.
                ServerProvider.Server.ItemRelationDB.Add(new ItemRelation(args.EntityType, args.Entity.Id, ItemType.NOTE, note.Note.Id, note.ItemDirection));
                ModuleInfoCollection.DefaultModule.RaiseSupportedEvent("Note.Action.EventKeys.NewNote", this, note);
            }
            return null;
        }
    }
}
