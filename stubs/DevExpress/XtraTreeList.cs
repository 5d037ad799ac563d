// Stand-in for the DevExpress TreeList (commercial, not obtainable here): a control around a
// DataGridView bound to the DataTable it is given, with columns, sorting, multi-select, focused
// and selected rows, header drawing, and the grid's drag and key events raised as its own.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList.Nodes
{
    /// <summary>
    /// One row of the list.
    /// </summary>
    public class TreeListNode
    {
        /// <summary>
        /// Every node here is a flat grid row with no parent or child nodes, unlike the DevExpress
        /// TreeList, whose nodes form a hierarchy.
        /// </summary>
        private readonly DataRowView m_row;

        internal TreeListNode(DataRowView row)
        {
            m_row = row;
        }

        public object GetValue(string fieldName)
        {
            return m_row[fieldName];
        }
    }
}

namespace DevExpress.XtraTreeList
{
    public enum ShowButtonModeEnum { Default, ShowForFocusedCell }

    public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);
    public delegate void CustomDrawColumnHeaderEventHandler(object sender, CustomDrawColumnHeaderEventArgs e);

    public class FocusedNodeChangedEventArgs : EventArgs
    {
        public FocusedNodeChangedEventArgs(TreeListNode node)
        {
            Node = node;
        }

        public TreeListNode Node { get; private set; }
    }

    /// <summary>
    /// Draws a header the default way; the object args are the grid's cell painting args.
    /// </summary>
    public class HeaderPainter
    {
        public void DrawObject(object objectArgs)
        {
            DataGridViewCellPaintingEventArgs e = (DataGridViewCellPaintingEventArgs)objectArgs;
            e.Paint(e.ClipBounds, DataGridViewPaintParts.All);
        }
    }

    public class CustomDrawColumnHeaderEventArgs : EventArgs
    {
        internal CustomDrawColumnHeaderEventArgs(TreeListColumn column, DataGridViewCellPaintingEventArgs e)
        {
            Column = column;
            Graphics = e.Graphics;
            CaptionRect = Rectangle.Inflate(e.CellBounds, -2, -2);
            Painter = new HeaderPainter();
            ObjectArgs = e;
        }

        public TreeListColumn Column { get; private set; }
        public Graphics Graphics { get; private set; }
        public Rectangle CaptionRect { get; private set; }
        public HeaderPainter Painter { get; private set; }
        public object ObjectArgs { get; private set; }
        public bool Handled { get; set; }
    }

    public class FormatInfo
    {
        private readonly DataGridViewColumn m_column;

        internal FormatInfo(DataGridViewColumn column)
        {
            m_column = column;
        }

        public FormatType FormatType { get; set; }

        public string FormatString
        {
            get { return m_column.DefaultCellStyle.Format; }
            set { m_column.DefaultCellStyle.Format = value; }
        }
    }

    public class ColumnOptions
    {
        public ColumnOptions()
        {
            AllowSort = true;
        }

        public bool AllowEdit { get; set; }
        public bool AllowFocus { get; set; }
        public bool AllowMove { get; set; }
        public bool AllowMoveToCustomizationForm { get; set; }
        public bool AllowSize { get; set; }
        public bool AllowSort { get; set; }
        public bool FixedWidth { get; set; }
        public bool ReadOnly { get; set; }
        public bool ShowInCustomizationForm { get; set; }
    }

    /// <summary>
    /// A column of the list, bound by field name to a column of the grid.
    /// </summary>
    public class TreeListColumn
    {
        private readonly TreeList m_treeList;
        private readonly DataGridViewColumn m_column;
        private RepositoryItem m_columnEdit;

        internal TreeListColumn(TreeList treeList, DataGridViewColumn column)
        {
            m_treeList = treeList;
            m_column = column;
            Format = new FormatInfo(column);
            OptionsColumn = new ColumnOptions();
        }

        public string FieldName { get { return m_column.DataPropertyName; } }
        public string Caption { get { return m_column.HeaderText; } set { m_column.HeaderText = value; m_treeList.Invalidate(true); } }
        public int Width { get { return m_column.Width; } set { m_column.Width = value; } }
        public bool Visible { get { return m_column.Visible; } set { m_column.Visible = value; } }
        public FormatInfo Format { get; private set; }
        public ColumnOptions OptionsColumn { get; private set; }

        public RepositoryItem ColumnEdit
        {
            get { return m_columnEdit; }
            set
            {
                m_columnEdit = value;
                if (value is RepositoryItemPictureEdit && m_column is DataGridViewImageColumn)
                {
                    m_column.DefaultCellStyle.NullValue = null;
                    ((DataGridViewImageColumn)m_column).ImageLayout = DataGridViewImageCellLayout.Normal;
                }
            }
        }

        public SortOrder SortOrder
        {
            get { return m_column.HeaderCell.SortGlyphDirection; }
            set { m_treeList.Sort(this, value); }
        }

        internal DataGridViewColumn GridColumn
        {
            get { return m_column; }
        }
    }

    public class BehaviorOptions
    {
        public bool AutoMoveRowFocus { get; set; }
        public bool Editable { get; set; }
        public bool MoveOnEdit { get; set; }
        public bool ResizeNodes { get; set; }
        public bool DragNodes { get; set; }
    }

    public class MenuOptions
    {
        public bool EnableColumnMenu { get; set; }
        public bool EnableFooterMenu { get; set; }
    }

    public class SelectionOptions
    {
        public bool EnableAppearanceFocusedCell { get; set; }
        public bool MultiSelect { get; set; }
    }

    public class ViewOptions
    {
        public bool AutoCalcPreviewLineCount { get; set; }
        public bool EnableAppearanceEvenRow { get; set; }
        public bool EnableAppearanceOddRow { get; set; }
        public bool ShowButtons { get; set; }
        public bool ShowFocusedFrame { get; set; }
        public bool ShowIndicator { get; set; }
        public bool ShowPreview { get; set; }
        public bool ShowRoot { get; set; }
        public bool ShowVertLines { get; set; }
    }

    public class TreeListAppearance
    {
        public AppearanceObject Empty { get; } = new AppearanceObject();
        public AppearanceObject EvenRow { get; } = new AppearanceObject();
        public AppearanceObject FocusedCell { get; } = new AppearanceObject();
        public AppearanceObject FocusedRow { get; } = new AppearanceObject();
        public AppearanceObject FooterPanel { get; } = new AppearanceObject();
        public AppearanceObject GroupButton { get; } = new AppearanceObject();
        public AppearanceObject GroupFooter { get; } = new AppearanceObject();
        public AppearanceObject HideSelectionRow { get; } = new AppearanceObject();
        public AppearanceObject HorzLine { get; } = new AppearanceObject();
        public AppearanceObject OddRow { get; } = new AppearanceObject();
        public AppearanceObject Preview { get; } = new AppearanceObject();
        public AppearanceObject Row { get; } = new AppearanceObject();
        public AppearanceObject SelectedRow { get; } = new AppearanceObject();
        public AppearanceObject TreeLine { get; } = new AppearanceObject();
        public AppearanceObject VertLine { get; } = new AppearanceObject();
    }

    /// <summary>
    /// A list of the rows of the DataTable given as DataSource, one grid column for each table column.
    /// </summary>
    public class TreeList : Control, ISupportInitialize
    {
        private static readonly Image s_blank = new Bitmap(1, 1);
        private readonly DataGridView m_grid = new Grid();

        /// <summary>
        /// Leaves Enter to the list's KeyDown, so it does not move the current row.
        /// </summary>
        private class Grid : DataGridView
        {
            protected override bool ProcessDialogKey(Keys keyData)
            {
                return keyData != Keys.Enter && base.ProcessDialogKey(keyData);
            }

            protected override bool ProcessDataGridViewKey(KeyEventArgs e)
            {
                return e.KeyCode != Keys.Enter && base.ProcessDataGridViewKey(e);
            }
        }

        public TreeList()
        {
            Appearance = new TreeListAppearance();
            OptionsBehavior = new BehaviorOptions();
            OptionsMenu = new MenuOptions();
            OptionsSelection = new SelectionOptions();
            OptionsView = new ViewOptions();
            RepositoryItems = new List<RepositoryItem>();
            Columns = new Dictionary<string, TreeListColumn>();

            m_grid.Dock = DockStyle.Fill;
            // The grid is always read-only here, so OptionsBehavior.Editable and the columns'
            // AllowEdit change nothing; in DevExpress those options let cells be edited in place.
            m_grid.ReadOnly = true;
            m_grid.AllowUserToAddRows = false;
            m_grid.AllowUserToDeleteRows = false;
            m_grid.AutoGenerateColumns = false;
            m_grid.RowHeadersVisible = false;
            m_grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // CurrentCellChanged also fires when only the column changes within the same row, so
            // FocusedNodeChanged can be raised here for a node that did not change; DevExpress
            // raises it only when the focused node changes.
            m_grid.CurrentCellChanged += (sender, e) => OnFocusedNodeChanged(new FocusedNodeChangedEventArgs(FocusedNode));
            m_grid.SelectionChanged += (sender, e) => OnSelectionChanged(e);
            m_grid.KeyDown += (sender, e) => OnKeyDown(e);
            m_grid.DragEnter += (sender, e) => OnDragEnter(e);
            m_grid.DragOver += (sender, e) => OnDragOver(e);
            m_grid.DragDrop += (sender, e) => OnDragDrop(e);
            m_grid.DragLeave += (sender, e) => OnDragLeave(e);
            m_grid.CellPainting += m_grid_CellPainting;
            m_grid.ColumnHeaderMouseClick += m_grid_ColumnHeaderMouseClick;
            m_grid.CellFormatting += (sender, e) =>
            {
                if (e.Value == DBNull.Value && m_grid.Columns[e.ColumnIndex] is DataGridViewImageColumn)
                {
                    e.Value = s_blank;
                    e.FormattingApplied = true;
                }
            };
            Controls.Add(m_grid);
        }

        public event FocusedNodeChangedEventHandler FocusedNodeChanged;
        public event EventHandler SelectionChanged;
        public event CustomDrawColumnHeaderEventHandler CustomDrawColumnHeader;

        public TreeListAppearance Appearance { get; private set; }
        public BorderStyles BorderStyle { get; set; }
        public BehaviorOptions OptionsBehavior { get; private set; }
        public MenuOptions OptionsMenu { get; private set; }
        public SelectionOptions OptionsSelection { get; private set; }
        public ViewOptions OptionsView { get; private set; }
        public List<RepositoryItem> RepositoryItems { get; private set; }
        public ShowButtonModeEnum ShowButtonMode { get; set; }
        public Dictionary<string, TreeListColumn> Columns { get; private set; }

        public override bool AllowDrop
        {
            get { return m_grid.AllowDrop; }
            set { m_grid.AllowDrop = value; }
        }

        public object DataSource
        {
            get { return m_grid.DataSource; }
            set
            {
                m_grid.Columns.Clear();
                Columns.Clear();
                // The value is cast to DataTable, so any other data source throws
                // InvalidCastException here, while the DevExpress TreeList also binds lists and
                // other data sources.
                foreach (DataColumn dataColumn in ((DataTable)value).Columns)
                {
                    DataGridViewColumn column = dataColumn.DataType == typeof(Image)
                        ? (DataGridViewColumn)new DataGridViewImageColumn() : new DataGridViewTextBoxColumn();
                    column.Name = column.DataPropertyName = column.HeaderText = dataColumn.ColumnName;
                    column.SortMode = DataGridViewColumnSortMode.Programmatic;
                    m_grid.Columns.Add(column);
                    Columns[dataColumn.ColumnName] = new TreeListColumn(this, column);
                }
                m_grid.DataSource = value;
            }
        }

        public int SortedColumnCount
        {
            get { return Columns.Values.Count(column => column.SortOrder != SortOrder.None); }
        }

        /// <summary>
        /// Sorts the rows by the one column; a header click sorts by a sortable column, ascending first.
        /// </summary>
        internal void Sort(TreeListColumn column, SortOrder order)
        {
            foreach (TreeListColumn other in Columns.Values)
                other.GridColumn.HeaderCell.SortGlyphDirection = SortOrder.None;
            column.GridColumn.HeaderCell.SortGlyphDirection = order;
            ((DataTable)DataSource).DefaultView.Sort = order == SortOrder.None ? ""
                : column.FieldName + (order == SortOrder.Descending ? " DESC" : " ASC");
        }

        private void m_grid_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            TreeListColumn column = Columns[m_grid.Columns[e.ColumnIndex].DataPropertyName];
            if (column.OptionsColumn.AllowSort && typeof(IComparable).IsAssignableFrom(((DataTable)DataSource).Columns[column.FieldName].DataType))
                Sort(column, column.SortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending);
        }

        /// <summary>
        /// The selected rows, top to bottom.
        /// </summary>
        public List<TreeListNode> Selection
        {
            get
            {
                return m_grid.SelectedRows.Cast<DataGridViewRow>().OrderBy(row => row.Index).Select(NodeOf).ToList();
            }
        }

        public TreeListNode FocusedNode
        {
            // A new TreeListNode is made on every call, so two reads of FocusedNode never give the
            // same object; DevExpress returns the same node instance each time.
            get { return m_grid.CurrentRow == null ? null : NodeOf(m_grid.CurrentRow); }
        }

        private TreeListNode NodeOf(DataGridViewRow row)
        {
            return new TreeListNode((DataRowView)row.DataBoundItem);
        }

        /// <summary>
        /// Focuses and selects the top row, if there is one.
        /// </summary>
        public void MoveFirst()
        {
            DataGridViewColumn column = m_grid.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.Visible);
            if (m_grid.Rows.Count == 0 || column == null) return;
            m_grid.CurrentCell = m_grid.Rows[0].Cells[column.Index];
            m_grid.ClearSelection();
            m_grid.Rows[0].Selected = true;
        }

        protected virtual void OnFocusedNodeChanged(FocusedNodeChangedEventArgs e)
        {
            if (FocusedNodeChanged != null) FocusedNodeChanged(this, e);
        }

        protected virtual void OnSelectionChanged(EventArgs e)
        {
            if (SelectionChanged != null) SelectionChanged(this, e);
        }

        protected override void OnContextMenuStripChanged(EventArgs e)
        {
            m_grid.ContextMenuStrip = ContextMenuStrip;
            base.OnContextMenuStripChanged(e);
        }

        private void m_grid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex != -1 || e.ColumnIndex < 0 || CustomDrawColumnHeader == null) return;
            TreeListColumn column;
            Columns.TryGetValue(m_grid.Columns[e.ColumnIndex].DataPropertyName, out column);
            CustomDrawColumnHeaderEventArgs args = new CustomDrawColumnHeaderEventArgs(column, e);
            CustomDrawColumnHeader(this, args);
            e.Handled = args.Handled;
        }

        public void BeginInit()
        {
        }

        /// <summary>
        /// Applies the row appearances and the selection mode.
        /// </summary>
        public void EndInit()
        {
            m_grid.MultiSelect = OptionsSelection.MultiSelect;
            m_grid.BackgroundColor = Appearance.Empty.BackColor;
            m_grid.DefaultCellStyle.BackColor = Appearance.EvenRow.BackColor;
            m_grid.DefaultCellStyle.ForeColor = Appearance.Row.ForeColor;
            m_grid.DefaultCellStyle.SelectionBackColor = Appearance.SelectedRow.BackColor;
            m_grid.DefaultCellStyle.SelectionForeColor = Appearance.SelectedRow.ForeColor;
            m_grid.AlternatingRowsDefaultCellStyle.BackColor = Appearance.OddRow.BackColor;
        }
    }
}
