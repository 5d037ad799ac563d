/*
 * Deletes general notes from a tree list. The worker stores the list and the last multi-entity
 * request for the base delete worker, and each deleted note is announced through the default
 * module's event system.
 */
using System;

using PELDEBEX.ServerCluster.Note;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Access;

using PELDEBEX.Client.Language;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Framework;

using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Library.BaseTreeList;

using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Client.Framework.Note.Action.EventArgs;
using PELDEBEX.Client.Framework.Note.Action.DragItems;

using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Access.Event;


namespace PELDEBEX.Client.Note.ListPanel
{
    public class DeleteWorker : PELDEBEX.Library.BaseWorker.DeleteWorker<NewNoteEventArgs>
    {
        public DeleteWorker(ctrlBaseTreeList<NewNoteEventArgs> treeList, MultiEntityArgs lastRequest)
        {
            m_treeList = treeList;
            m_lastRequest = lastRequest;
            m_itemType = ItemType.GeneralNote;
        }

        /// <summary>
        /// Raises RemoveNote with this worker as sender and a new args object. That object copies
        /// only Note, ItemDirection, IsKnown and IsRead, so any other property on the incoming args
        /// does not reach listeners.
        /// </summary>
        protected override void DeleteFormLog(NewNoteEventArgs args)
        {
            ModuleInfoCollection.DefaultModule.RaiseSupportedEvent("Note.Action.EventKeys.RemoveNote",
                this, new NewNoteEventArgs
                        {
                            Note = args.Note,
                            ItemDirection = args.ItemDirection,
                            IsKnown = args.IsKnown,
                            IsRead = args.IsRead
                        });
        }
    }
}
