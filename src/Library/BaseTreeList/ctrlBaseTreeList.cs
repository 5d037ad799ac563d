using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;

namespace PELDEBEX.Library.BaseTreeList
{
    /// <summary>
    /// An item of a list, known by its UID.
    /// </summary>
    [Serializable]
    public abstract class BaseListArgs : EventArgs
    {
        public abstract string UID { get; }
        public abstract Guid ItemId { get; }
        /// <summary>
        /// The item's current comment, or null.
        /// </summary>
        public abstract string Comment { get; }
        /// <summary>
        /// The item's downloaded file, if any.
        /// </summary>
        public string BinaryFilePath { get; set; }
    }

    /// <summary>
    /// What a list needs from the control that shows it: the table, its rows and columns.
    /// </summary>
    public interface ITreeListHost<T> where T : BaseListArgs
    {
        ctrlBaseTreeList<T> TreeList { get; }
        void InitArgs();
        bool GetDataRow(T args, DataRow row);
        DataTable GetDataTable();
        void CustomizeColumns();
        bool IsArgsVisible(T args);
        bool IsFilteringAllowed();
        void AfterInit();
    }

    /// <summary>
    /// A list of items: one row of the host's table for each, keyed by UID.
    /// </summary>
    public class ctrlBaseTreeList<T> : TreeList where T : BaseListArgs
    {
        public delegate void FocusedNodeChangedDlg(object sender, FocusedNodeChangedEventArgs e);
        public delegate void SelectionChangedDlg(object sender, EventArgs e);
        public delegate void NodeEventDlg(object sender, IList<T> objects, KeyEventArgs e);

        private readonly Dictionary<string, T> m_args = new Dictionary<string, T>();
        private ITreeListHost<T> m_host;
        private DataTable m_table;

        public ctrlBaseTreeList()
        {
            AllowDrop = true;
            FocusedNodeChanged += (sender, e) => Post(() => { if (AsyncFocusedNodeChanged != null) AsyncFocusedNodeChanged(this, e); });
            SelectionChanged += (sender, e) => Post(() => { if (AsyncSelectionChanged != null) AsyncSelectionChanged(this, e); });
        }

        /// <summary>
        /// Raised after the focus change has been handled.
        /// </summary>
        public event FocusedNodeChangedDlg AsyncFocusedNodeChanged;
        /// <summary>
        /// Raised after the selection change has been handled.
        /// </summary>
        public event SelectionChangedDlg AsyncSelectionChanged;
        /// <summary>
        /// Enter on the list, with the selected items, while EnableKeyEvents is on.
        /// </summary>
        public event NodeEventDlg KeyOpen;
        /// <summary>
        /// Delete on the list, with the selected items, while EnableKeyEvents is on.
        /// </summary>
        public event NodeEventDlg KeyDelete;

        public bool EnableKeyEvents { get; set; }

        public IList<T> SelectionArgs
        {
            get { return Selection.Select(FindArgs).Where(args => args != null).ToList(); }
        }

        public T FocusedArgs
        {
            get { return FocusedNode == null ? null : FindArgs(FocusedNode); }
        }

        /// <summary>
        /// Binds the host's table and lets the host set up the columns.
        /// </summary>
        public void LoadData(ITreeListHost<T> host)
        {
            m_host = host;
            host.InitArgs();
            m_table = host.GetDataTable();
            DataSource = m_table;
            Columns["UID"].Visible = Columns["ParentID"].Visible = Columns["ImageIndex"].Visible = false;
            host.CustomizeColumns();
            host.AfterInit();
        }

        /// <summary>
        /// Adds a row for each item the list does not hold yet and the host lets through.
        /// </summary>
        public void AddArgs(IList<T> list)
        {
            foreach (T args in list)
            {
                if (m_args.ContainsKey(args.UID) || (m_host.IsFilteringAllowed() && !m_host.IsArgsVisible(args)))
                    continue;
                DataRow row = m_table.NewRow();
                m_host.GetDataRow(args, row);
                m_table.Rows.Add(row);
                m_args[args.UID] = args;
            }
        }

        public void RemoveArgs(IList<T> list)
        {
            foreach (T args in list)
            {
                DataRow row = m_table.Rows.Find(args.UID);
                if (row != null) m_table.Rows.Remove(row);
                m_args.Remove(args.UID);
            }
        }

        /// <summary>
        /// Puts the item in the place of the one with its UID; ifRefilter drops it when the host no
        /// longer lets it through, ifRefreshRow fills its row again.
        /// </summary>
        public void UpdateArgs(T args, bool ifRefilter, bool ifRefreshRow)
        {
            if (!m_args.ContainsKey(args.UID)) return;
            m_args[args.UID] = args;
            if (ifRefilter && m_host.IsFilteringAllowed() && !m_host.IsArgsVisible(args))
                RemoveArgs(new[] { args });
            else if (ifRefreshRow)
                m_host.GetDataRow(args, m_table.Rows.Find(args.UID));
        }

        public T FindArgs(string uid)
        {
            T args;
            return m_args.TryGetValue(uid, out args) ? args : null;
        }

        public void ResetAll()
        {
            if (m_table != null) m_table.Clear();
            m_args.Clear();
        }

        public void MoveFocusToTop()
        {
            MoveFirst();
        }

        /// <summary>
        /// A new list reports its selection, empty, so that its host can set up for it.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            OnSelectionChanged(EventArgs.Empty);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!EnableKeyEvents) return;
            if (e.KeyCode == Keys.Enter && KeyOpen != null)
                KeyOpen(this, SelectionArgs, e);
            else if (e.KeyCode == Keys.Delete && KeyDelete != null)
                KeyDelete(this, SelectionArgs, e);
        }

        private T FindArgs(TreeListNode node)
        {
            return FindArgs((string)node.GetValue("UID"));
        }

        private void Post(MethodInvoker handler)
        {
            if (IsHandleCreated) BeginInvoke(handler);
            else handler();
        }
    }
}
