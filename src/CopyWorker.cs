/*
 * Handles copying and cutting notes from a tree list. Download reads a note through the note data
 * layer and returns its temporary location, and can pass transfer progress on to the base worker
 * while it runs. GetDragObj wraps the selected items, the source entity and a copy type in a
 * DataObject. The cut worker changes only the copy type it passes.
 */
using System.Collections.Generic;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework.Note.Action.DragItems;
using PELDEBEX.Client.Framework.Note.Action.EventArgs;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Client.Global;
using System.Windows.Forms;
using PELDEBEX.Client.Framework;
using PELDEBEX.ServerCluster.Note;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Client.Note.ListPanel
{
    /// <summary>
    /// 复制笔记
    /// </summary>
    public class CopyWorker : global::PELDEBEX.Library.BaseWorker.CopyWorker<NewNoteEventArgs>
    {
        /// <summary>
        /// 数据访问层
        /// </summary>
        private readonly INoteDB m_itemDB;
        /// <summary>
        /// 正在复制的实体
        /// </summary>
        protected EntityBase m_fromEntity;

        /// <summary>
        /// 构造适配器
        /// </summary>
        CopyWorker(ctrlBaseTreeList<NewNoteEventArgs> treeList, INoteDB itemDB)
        {
            m_treeList = treeList;
            m_itemDB = itemDB;
            // m_treeList and m_itemType are inherited from the base worker; this sets the item
            // type to notes.
            m_itemType = ItemType.Note;
        }

        /// <summary>
        /// 构造适配器
        /// </summary>
        public CopyWorker(ctrlBaseTreeList<NewNoteEventArgs> treeList, EntityBase fromEntity)
            : this(treeList, ServerProvider.Server.NoteDB)
        {
            // Chains to the private constructor with the server's note data layer, then keeps the
            // source entity that GetDragObj puts into each drag item.
            this.m_fromEntity = fromEntity;
        }
        /// <summary>
        /// 下载笔记
        /// </summary>
        /// <param name="args">笔记列表子项参数</param>
        /// <returns>生成的缓存文件</returns>
        protected override string Download(NewNoteEventArgs args, bool ifRaiseProgress)
        {
            //如果需要显示下载进度条
            if(ifRaiseProgress)
                m_itemDB.OnProgress += m_noteDB_OnProgress;
            // The finally block removes the progress handler even if Read throws, so handlers do
            // not pile up on m_itemDB across downloads.
            try
            {
                // Reads the note with the second argument true; of the result only TempLoc is
                // returned.
                NoteLong note = m_itemDB.Read(args.ItemId, true);
                return note.TempLoc;
            }
            finally
            {
                if(ifRaiseProgress)
                    m_itemDB.OnProgress -= m_noteDB_OnProgress;
            }
        }

        /// <summary>
        /// 处理文件下载的进度
        /// </summary>
        private void m_noteDB_OnProgress(object sender, FileTransferEventArgs args)
        {
            // Passes the transferred bytes, total bytes and message unchanged to the base worker's
            // progress reporting.
            base.OnWorkerProgress(args.BytesTransferred, args.BytesTotal, args.Message);
        }

        /// <summary>
        /// 因某原因（如用户取消）而引起的对文件下载的取消
        /// </summary>
        protected override void CancelDownload()
        {
            // Hands cancellation to the data layer.
            m_itemDB.CancelFileDownload();
        }

        /// <summary>
        /// 获取要Copy的拖动数据包
        /// </summary>
        /// <param name="args">列表的子项数据参数</param>
        /// <returns>拖动数据包</returns>
        protected override DataObject GetDragObj(IList<NewNoteEventArgs> args)
        {
            return GetDragObj(args, CopyType.Copy);
        }
        /// <summary>
        /// 获取拖动数据包
        /// </summary>
        protected DataObject GetDragObj(IList<NewNoteEventArgs> args, PELDEBEX.Client.Framework.CopyType copyType)
        {
            // Copies the list into an array for the NoteDragItem constructor, keeping the order;
            // an empty list gives an empty array.
            NewNoteEventArgs[] arr = new NewNoteEventArgs[args.Count];
            for (int i = 0; i < args.Count; i++)
                arr[i] = args[i];

            // The drag item carries the fixed string, the items, m_fromEntity and the copy type
            // chosen by the caller.
            NoteDragItem dragItem = new NoteDragItem("Note.ListPanel.Modules.ctrlNoteList", arr, this.m_fromEntity, copyType);
            DataObject data = new DataObject();
            // Stored under the NoteDragItem type as its format, so a receiver fetches it by that
            // same type.
            data.SetData(typeof(NoteDragItem), dragItem);
            return data;
        }
    }

    /// <summary>
    /// 剪切
    /// </summary>
    class CutWorker : CopyWorker
    {
        public CutWorker(ctrlBaseTreeList<NewNoteEventArgs> treeList, EntityBase fromEntity)
            : base (treeList,fromEntity)
        {
        }
        protected override DataObject GetDragObj(IList<NewNoteEventArgs> args)
        {
            // The only change from CopyWorker: the same package is built with CopyType.Cut, so a
            // receiver can tell a cut from a copy.
            return GetDragObj(args, CopyType.Cut);
        }
    }
}
