using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework.DragDrop;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Common;

namespace Base.ListPanel
{
    /// <summary>
    /// Moves the items of a drag item to an entity, asking before each, then updates the list.
    /// </summary>
    public abstract class BaseMoveWorker<TDrag, T> : ListWorker<MoveEventArgs<TDrag, T>, T>
        where TDrag : DragItem where T : BaseListArgs
    {
        protected MoveEventArgs<TDrag, T> m_associateArgs;
        protected TreeListHandler<T> m_treeListHandler;

        protected BaseMoveWorker(ctrlBaseTreeList<T> treeList)
        {
            m_treeList = treeList;
        }

        protected abstract string GetDuplicateString(T args);
        protected abstract string GetConfitmMoveString(T args);
        /// <summary>
        /// The relations to send to the server: every one but the last is removed, the last added.
        /// </summary>
        protected abstract ItemRelation[] GetRelations(T args);
        protected abstract TreeListHandler<T> TreeListHandler { get; }

        /// <summary>
        /// An item already related to the target is skipped with a message; any other moves when the
        /// user says Yes, losing its relation to the entity it came from. Returns the moved items.
        /// </summary>
        protected override IList<T> _Run(MoveEventArgs<TDrag, T> param)
        {
            m_associateArgs = param;
            ItemRelationDB relationDB = ServerProvider.Server.ItemRelationDB;
            string caption = LanguageService.GetString("Dialog.Note.Caption");
            List<T> moved = new List<T>();
            foreach (T item in param.Items)
            {
                ItemRelation[] relations = GetRelations(item);
                ItemRelation target = relations[relations.Length - 1];
                if (relationDB.ListAll(target.ItemType, target.ItemId).Any(r =>
                    r.LeftType == param.MoveToEntity.EntityType && r.LeftId == param.MoveToEntity.Id))
                {
                    OnUI(() => PELDEBEXMessageBox.Show(m_owner, GetDuplicateString(item), caption, MessageBoxButtons.OK, MessageBoxIcon.Information));
                    continue;
                }
                if (OnUI(() => PELDEBEXMessageBox.Show(m_owner, GetConfitmMoveString(item), caption,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question)) != DialogResult.Yes)
                    continue;
                relationDB.Remove(param.Data.FromEntity, target.ItemType, target.ItemId);
                relationDB.Move(relations);
                moved.Add(item);
            }
            return moved;
        }

        protected override IList<T> _RunAfter(IList<T> result)
        {
            TreeListHandler.UpdateMovedItems(result);
            return result;
        }
    }

    /// <summary>
    /// Brings a list up to date after a move.
    /// </summary>
    public class TreeListHandler<T> where T : BaseListArgs
    {
        private readonly ctrlBaseTreeList<T> m_treeList;

        public TreeListHandler(ctrlBaseTreeList<T> treeList)
        {
            m_treeList = treeList;
        }

        /// <summary>
        /// The moved items the list holds have left it; the others have come to it.
        /// </summary>
        public void UpdateMovedItems(IList<T> movedItems)
        {
            List<T> held = movedItems.Where(item => m_treeList.FindArgs(item.UID) != null).ToList();
            m_treeList.RemoveArgs(held);
            m_treeList.AddArgs(movedItems.Except(held).ToList());
        }
    }
}
