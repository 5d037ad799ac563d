// Stand-in for the DevExpress XtraBars controls (commercial, not obtainable here): the bar manager,
// bars, bar items and popups, rebuilt as thin working wrappers over WinForms tool strips.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
    public enum BarLinkUserDefines { PaintStyle }
    public enum BarItemPaintStyle { Standard, CaptionGlyph }
    public enum BarCanDockStyle { Top }
    public enum BarDockStyle { Top }
    public enum BarButtonStyle { Default, DropDown, Check }
    public enum BarItemVisibility { Always, Never }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item)
        {
            Item = item;
        }

        public BarItem Item { get; private set; }
    }

    public class BarManagerCategory
    {
        public BarManagerCategory(string name, Guid guid)
        {
            Name = name;
            Guid = guid;
        }

        public string Name { get; private set; }
        public Guid Guid { get; private set; }
    }

    /// <summary>
    /// One place of an item in a bar or menu; only the item and the group separator are used.
    /// </summary>
    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) : this(item, false)
        {
        }

        public LinkPersistInfo(BarItem item, bool beginGroup)
        {
            Item = item;
            BeginGroup = beginGroup;
        }

        /// <summary>
        /// Only item and beginGroup are kept; keyTip, visible, mostRecent, width, glyph and
        /// paintStyle are ignored here, whereas DevExpress applies them to the link.
        /// </summary>
        public LinkPersistInfo(BarLinkUserDefines userDefines, BarItem item, string keyTip, bool beginGroup,
            bool visible, bool mostRecent, int width, object glyph, BarItemPaintStyle paintStyle)
            : this(item, beginGroup)
        {
        }

        public BarItem Item { get; private set; }
        public bool BeginGroup { get; private set; }

        internal static void AddTo(ToolStripItemCollection items, IEnumerable<LinkPersistInfo> links, bool inMenu)
        {
            foreach (LinkPersistInfo link in links)
            {
                ToolStripItem item = link.Item.CreateLink(inMenu);
                if (link.BeginGroup && items.Count > 0)
                {
                    // The separator is shown and hidden with the item it begins.
                    ToolStripSeparator separator = new ToolStripSeparator();
                    separator.Available = item.Available;
                    item.VisibleChanged += delegate { separator.Available = item.Available; };
                    items.Add(separator);
                }
                items.Add(item);
            }
        }
    }

    public abstract class BarItem
    {
        internal BarManager Manager;

        internal abstract ToolStripItem CreateLink(bool inMenu);
    }

    /// <summary>
    /// Keeps its caption, hint, image, enabled state, visibility and check state in step with every
    /// tool strip item made for it, and raises ItemClick and DownChanged.
    /// </summary>
    public class BarButtonItem : BarItem
    {
        private readonly List<ToolStripItem> m_links = new List<ToolStripItem>();
        private string m_caption;
        private string m_hint;
        private int m_imageIndex = -1;
        private bool m_enabled = true;
        private bool m_down;
        private BarItemVisibility m_visibility;

        public event ItemClickEventHandler ItemClick;
        public event ItemClickEventHandler DownChanged;

        public string Name { get; set; }
        public int Id { get; set; }
        public Guid CategoryGuid { get; set; }
        public BarItemPaintStyle PaintStyle { get; set; }
        public BarButtonStyle ButtonStyle { get; set; }
        public bool ActAsDropDown { get; set; }
        public PopupControlContainer DropDownControl { get; set; }

        public string Caption { get { return m_caption; } set { m_caption = value; Sync(); } }
        public string Hint { get { return m_hint; } set { m_hint = value; Sync(); } }
        public int ImageIndex { get { return m_imageIndex; } set { m_imageIndex = value; Sync(); } }
        public bool Enabled { get { return m_enabled; } set { m_enabled = value; Sync(); } }
        public BarItemVisibility Visibility { get { return m_visibility; } set { m_visibility = value; Sync(); } }

        public bool Down
        {
            get { return m_down; }
            set
            {
                if (m_down == value) return;
                m_down = value;
                Sync();
                if (DownChanged != null) DownChanged(this, new ItemClickEventArgs(this));
            }
        }

        internal override ToolStripItem CreateLink(bool inMenu)
        {
            ToolStripItem link;
            if (inMenu)
                link = new ToolStripMenuItem();
            else if (ButtonStyle == BarButtonStyle.DropDown && DropDownControl != null)
                link = DropDownControl.CreateButton();
            else
                link = new ToolStripButton();
            // A drop-down button never raises ItemClick here, whatever ActAsDropDown says; in
            // DevExpress the main part of a drop-down button raises ItemClick unless ActAsDropDown
            // is set.
            if (!(link is ToolStripDropDownButton))
                link.Click += OnLinkClick;
            link.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            m_links.Add(link);
            Sync();
            return link;
        }

        private void OnLinkClick(object sender, EventArgs e)
        {
            if (ButtonStyle == BarButtonStyle.Check)
                Down = !Down;
            if (ItemClick != null) ItemClick(this, new ItemClickEventArgs(this));
        }

        private void Sync()
        {
            ImageList images = Manager == null ? null : Manager.Images;
            foreach (ToolStripItem link in m_links)
            {
                link.Text = m_caption;
                link.ToolTipText = m_hint;
                link.Enabled = m_enabled;
                link.Visible = m_visibility != BarItemVisibility.Never;
                link.Image = images != null && m_imageIndex >= 0 && m_imageIndex < images.Images.Count
                    ? images.Images[m_imageIndex] : null;
                if (link is ToolStripButton) ((ToolStripButton)link).Checked = m_down;
                if (link is ToolStripMenuItem) ((ToolStripMenuItem)link).Checked = m_down;
            }
        }
    }

    public class BarOptions
    {
        public bool AllowQuickCustomization { get; set; }
        public bool UseWholeRow { get; set; }
    }

    public class Bar
    {
        public Bar()
        {
            LinksPersistInfo = new List<LinkPersistInfo>();
            OptionsBar = new BarOptions();
        }

        public string BarName { get; set; }
        public string Text { get; set; }
        public BarCanDockStyle CanDockStyle { get; set; }
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        public BarDockStyle DockStyle { get; set; }
        public List<LinkPersistInfo> LinksPersistInfo { get; private set; }
        public BarOptions OptionsBar { get; private set; }
    }

    /// <summary>
    /// The area a bar docks in; the bar manager puts the tool strip of a top bar into the top one.
    /// </summary>
    public class BarDockControl : Control
    {
    }

    /// <summary>
    /// Turns the links of its bars into tool strips on its form when initialisation ends.
    /// </summary>
    public class BarManager : Component, ISupportInitialize
    {
        public BarManager(IContainer container)
        {
            container.Add(this);
            Bars = new List<Bar>();
            Categories = new List<BarManagerCategory>();
            DockControls = new List<BarDockControl>();
            Items = new List<BarItem>();
        }

        public List<Bar> Bars { get; private set; }
        public List<BarManagerCategory> Categories { get; private set; }
        public List<BarDockControl> DockControls { get; private set; }
        public List<BarItem> Items { get; private set; }
        public Control Form { get; set; }
        public ImageList Images { get; set; }
        public int MaxItemId { get; set; }
        public DevExpress.Utils.ToolTipController ToolTipController { get; set; }

        /// <summary>
        /// The context menu strip is built once, at this call, so links added to the menu
        /// afterwards never show; DevExpress reads the menu's links each time it pops up.
        /// </summary>
        public void SetPopupContextMenu(Control control, PopupMenu menu)
        {
            control.ContextMenuStrip = menu.CreateStrip();
        }

        public void BeginUpdate()
        {
            Form.SuspendLayout();
        }

        public void EndUpdate()
        {
            Form.ResumeLayout();
        }

        public void BeginInit()
        {
        }

        /// <summary>
        /// Tool strips are built only here, so bars, links or items added after EndInit never
        /// appear. DockRow, DockCol and OptionsBar are ignored, and every bar goes into the one top
        /// host in list order, whereas the DevExpress bar manager places bars by dock row and
        /// column and shows later changes.
        /// </summary>
        public void EndInit()
        {
            foreach (BarItem item in Items)
                item.Manager = this;
            Control host = DockControls.Find(d => d.Dock == DockStyle.Top) ?? Form;
            foreach (Bar bar in Bars)
            {
                ToolStrip strip = new ToolStrip();
                strip.GripStyle = ToolStripGripStyle.Hidden;
                strip.Text = bar.Text;
                LinkPersistInfo.AddTo(strip.Items, bar.LinksPersistInfo, false);
                host.Controls.Add(strip);
            }
        }
    }

    /// <summary>
    /// A context menu; BeforePopup is raised before it opens.
    /// </summary>
    public class PopupMenu : Component, ISupportInitialize
    {
        public PopupMenu(IContainer container)
        {
            container.Add(this);
            LinksPersistInfo = new List<LinkPersistInfo>();
        }

        public event CancelEventHandler BeforePopup;

        public List<LinkPersistInfo> LinksPersistInfo { get; private set; }
        public BarManager Manager { get; set; }
        public string Name { get; set; }

        internal ContextMenuStrip CreateStrip()
        {
            ContextMenuStrip strip = new ContextMenuStrip();
            LinkPersistInfo.AddTo(strip.Items, LinksPersistInfo, true);
            strip.Opening += (sender, e) =>
            {
                if (BeforePopup != null) BeforePopup(this, e);
            };
            return strip;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    /// <summary>
    /// A control shown under a drop-down button while it is open.
    /// </summary>
    public class PopupControlContainer : Control, ISupportInitialize
    {
        private ToolStripDropDown m_dropDown;

        public PopupControlContainer(IContainer container)
        {
            container.Add(this);
        }

        public DevExpress.XtraEditors.Controls.BorderStyles BorderStyle { get; set; }
        public BarManager Manager { get; set; }

        internal ToolStripDropDownButton CreateButton()
        {
            m_dropDown = new ToolStripDropDown();
            Visible = true;
            ToolStripControlHost host = new ToolStripControlHost(this);
            host.AutoSize = false;
            host.Size = Size;
            m_dropDown.Items.Add(host);
            ToolStripDropDownButton button = new ToolStripDropDownButton();
            button.DropDown = m_dropDown;
            return button;
        }

        public void HidePopup()
        {
            if (m_dropDown != null) m_dropDown.Close();
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
