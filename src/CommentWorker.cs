/*
 * Saves edits to general notes shown in a tree list. Update sends the note and its new item
 * content to the note database, then stores the returned note back on the same args object, which
 * it also returns.
 */
using PELDEBEX.ServerCluster.Note;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Access;

using PELDEBEX.Client.Language;
using PELDEBEX.Client.Global;

using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Library.BaseTreeList;

using PELDEBEX.Client.Access.Proxy;

using PELDEBEX.Client.Framework.Note.Action.EventArgs;

namespace PELDEBEX.Client.Note.ListPanel
{
    public class CommentWorker : PELDEBEX.Library.BaseWorker.CommentWorker<NewNoteEventArgs>
    {
        private readonly INoteDB m_itemDB;

        /// <summary>
        /// Takes the note database from ServerProvider when the worker is built and passes it to
        /// the other constructor.
        /// </summary>
        public CommentWorker(ctrlBaseTreeList<NewNoteEventArgs> treeList)
            : this(treeList, ServerProvider.Server.NoteDB)
        {
        }

        public CommentWorker(ctrlBaseTreeList<NewNoteEventArgs> treeList, INoteDB itemDB)
        {
            m_treeList = treeList;
            m_itemDB = itemDB;
            m_itemType = ItemType.GeneralNote;
        }

        protected override NewNoteEventArgs Update(NewNoteEventArgs args, ItemNew itemNew)
        {
            PELDEBEX.ServerCluster.Note.Note note = m_itemDB.Update(args.Note, itemNew);
            args.Note = note;
            return args;
        }
    }
}
