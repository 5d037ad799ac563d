/*
 * Downloads the file content of a general note. Download reads the full note from the server's
 * note database and returns its temporary file location, and can pass the database's transfer
 * progress on to the worker's own progress reporting. CancelDownload asks the same database
 * instance to stop the transfer.
 */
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
    public class DownloadWorker : PELDEBEX.Library.BaseWorker.DownloadWorker<NewNoteEventArgs>
    {
        private INoteDB m_itemDB;

        public DownloadWorker(ctrlBaseTreeList<NewNoteEventArgs> treeList)
        {
            m_treeList = treeList;
            m_itemType = ItemType.GeneralNote;
        }

        protected override string Download(NewNoteEventArgs args, bool ifRaiseProgress)
        {
            // The database is looked up again on every download and kept in a field, so
            // CancelDownload reaches the instance that is doing the current read.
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
                // Unsubscribes under the same flag as the subscription, and inside finally so the
                // handler is detached even when Read throws. A new delegate removes the old one
                // because delegates with the same target and method compare equal.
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
    }
}
