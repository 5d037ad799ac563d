/*
 * Opens general notes in the note editor. _Run first checks out every note on the server, records
 * the returned user id on the note and raises UpdateNote, then lets the base download worker fetch
 * the files through Download. _RunAfter asks the editor module to show each note, choosing the
 * ViewNote form by whether the checkout belongs to the logged-in user. m_itemDB is reassigned by
 * both CheckOut and Download, and CancelDownload uses whichever instance was assigned last.
 */
using System;
using System.Collections.Generic;

using PELDEBEX.ServerCluster.Note;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Access;

using PELDEBEX.Client.Language;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Framework;

using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Library.BaseTreeList;

using PELDEBEX.Client.Framework.Note.Editor.EventArgs;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Client.Framework.Note.Action.EventArgs;
using PELDEBEX.Client.Framework.Note.Action.DragItems;

using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Access.Event;

namespace PELDEBEX.Client.Note.ListPanel
{
    public class OpenWorker : PELDEBEX.Library.BaseWorker.DownloadWorker<NewNoteEventArgs>
    {
        private INoteDB m_itemDB;

        public OpenWorker(ctrlBaseTreeList<NewNoteEventArgs> treeList)
        {
            m_treeList = treeList;
            m_itemType = ItemType.GeneralNote;
        }

        protected override IList<NewNoteEventArgs> _Run(IList<NewNoteEventArgs> downloadArgs)
        {
            // Every note is checked out before the base _Run starts any download. BinaryFilePath
            // is set to null before the event, so listeners receive the args without a file path.
            foreach (NewNoteEventArgs param in downloadArgs)
            {
                Guid checkOutUserId = this.CheckOut(param.Note.Id);
                param.Note.CheckoutUserId = checkOutUserId;
                param.BinaryFilePath = null;
                // Raised with a null sender and the same args object that is later passed to the
                // base _Run.
                ModuleInfoCollection.DefaultModule.RaiseSupportedEvent("Note.Action.EventKeys.UpdateNote", null, param);
            }
            return base._Run(downloadArgs);
        }

        private Guid CheckOut(Guid noteItemId)
        {
            m_itemDB = ServerProvider.Server.NoteDB;
            return m_itemDB.CheckOut(noteItemId);
        }

        /// <summary>
        /// Performs the same read as DownloadWorker.Download: it returns the temporary file
        /// location and passes on progress only when ifRaiseProgress is set.
        /// </summary>
        protected override string Download(NewNoteEventArgs args, bool ifRaiseProgress)
        {
            m_itemDB = ServerProvider.Server.NoteDB;
            if (ifRaiseProgress)
                m_itemDB.OnProgress += new ProgressEventDlg(m_itemDB_OnProgress);

            try
            {
                PELDEBEX.ServerCluster.Note.NoteLong noteLong = m_itemDB.Read(args.ItemId, true);
                return noteLong.TempLoc;
            }
            finally
            {
                if (ifRaiseProgress)
                    m_itemDB.OnProgress -= new ProgressEventDlg(m_itemDB_OnProgress);
            }
        }

        private void m_itemDB_OnProgress(object sender, FileTransferEventArgs args)
        {
            this.OnWorkerProgress(args.BytesTransferred, args.BytesTotal, args.Message);
        }

        protected override void CancelDownload()
        {
            m_itemDB.CancelFileDownload();
        }

        protected override IList<NewNoteEventArgs> _RunAfter(IList<NewNoteEventArgs> param)
        {
            foreach (NewNoteEventArgs eventArgs in param)
            {
                // If the checkout user id equals the logged-in user, the editor gets ViewNote args
                // built from five values. For any other id, the args also carry a true value
                // before the subject.
                if (eventArgs.Note.CheckoutUserId == Global.Global.LoginUserId)
                {
                    Actions.PerformAction("Note.Editor.Modules.NoteEditor", "Note.Editor.SupportedKeys.ViewNote",
                        this, new ViewNoteArgs(eventArgs.Note.Id, eventArgs.Note.CommentId, eventArgs.BinaryFilePath, eventArgs.Note.CreatedOn, eventArgs.Note.Subject));
                }
                else {
                    Actions.PerformAction("Note.Editor.Modules.NoteEditor", "Note.Editor.SupportedKeys.ViewNote",
                        this, new ViewNoteArgs(eventArgs.Note.Id, eventArgs.Note.CommentId, eventArgs.BinaryFilePath, eventArgs.Note.CreatedOn, true, eventArgs.Note.Subject));
                }
            }
            return base._RunAfter(param);
        }

    }
}
