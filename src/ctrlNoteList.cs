/*
 * Shows the notes linked to the entity of the last load request in a multi-select tree list, with
 * a toolbar, a context menu, a date-range popup and an optional preview pane below a splitter. A
 * load action stores its MultiEntityArgs in m_lastRequest, and RefreshData turns that request and
 * the saved date range into a QueryParam for a background QueryWorker, whose completion updates
 * the menu buttons on the UI thread. Framework events for new, updated, synced and changed notes
 * either patch single rows or rerun the query when a note's relations point at the current entity.
 * Focus changes drive the preview, which downloads the note file first when it is not on disk.
 * Menu, keyboard, clipboard and drag-and-drop actions hand the selection or the dropped data to
 * worker objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Base;
using PELDEBEX.Client.Framework.DateBrowser.EventArgs;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Note.Action.DragItems;
using PELDEBEX.Client.Framework.Note.Action.EventArgs;
using PELDEBEX.Client.Framework.Note.Viewer.EventArgs;

using PELDEBEX.ServerCluster.Common;

using log4net;
using System.Reflection;
using PELDEBEX.Client.Framework.Business;
using System.Drawing;
using PELDEBEX.Client.Framework.DragDrop;
using System.IO;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.ServerCluster.Note;
using PELDEBEX.Library.BaseWorker;
using DevExpress.XtraBars;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.Client.Framework.Synchronization.EventArgs;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Client.Framework.Default.Types;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Icon;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Global;
using PELDEBEX.ServerCluster.License;
using PELDEBEX.Client.DragDrop;
using PELDEBEX.Client.Access.Event;
using PELDEBEX.Client.Access.Proxy;

namespace PELDEBEX.Client.Note.ListPanel
{
    /// <summary>
    /// Acts as the ITreeListHost of its own tree list, supplying the table schema in GetDataTable,
    /// one row per note in GetDataRow and the column editors in CustomizeColumns. The module key in
    /// the attribute is the same string the control passes as its source name in move and associate
    /// requests.
    /// </summary>
    [Module("Note.ListPanel.Modules.ctrlNoteList")]
    public sealed class ctrlNoteList : BaseUserControl, ITreeListHost<NewNoteEventArgs>
    {
        private readonly static ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Component Designer generated code
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarManager m_barManager;
        private DevExpress.XtraBars.Bar bar1;
        private DevExpress.XtraBars.BarButtonItem m_mnuDateBrowser;
        private DevExpress.XtraBars.PopupControlContainer m_ppuDateBrowser;
        private DevExpress.XtraBars.BarButtonItem m_mnuOpen;
        private DevExpress.XtraBars.BarButtonItem m_mnuRemove;
        private DevExpress.XtraBars.BarButtonItem m_mnuComment;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraBars.BarButtonItem m_mnuCopy;
        private DevExpress.XtraBars.BarButtonItem m_mnuCut;
        private DevExpress.XtraBars.BarButtonItem m_mnuPaste;
        private DevExpress.Utils.ToolTipController m_toolTipController;
        /// <summary>
        /// Ticks every 1000 ms once InitializeComponent has run; the tick handler only looks for a
        /// change of calendar day.
        /// </summary>
        private System.Windows.Forms.Timer m_timerDate;
        private DevExpress.XtraBars.Bar m_barMain;
        private DevExpress.XtraBars.PopupMenu m_ppuMain;
        /// <summary>
        /// Multi-select, read-only list of notes keyed by UID; its selection feeds every menu
        /// action.
        /// </summary>
        private ctrlBaseTreeList<NewNoteEventArgs> m_lvwList;
        /// <summary>
        /// CustomizeColumns replaces this with a new editor for the StatusIcon column, so the
        /// designer-created instance is not the one bound to that column.
        /// </summary>
        private DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit m_picStatusIcon;
        private DevExpress.XtraEditors.SplitterControl m_splitterControl;
        private DevExpress.XtraEditors.PanelControl m_pnlPreview;
        /// <summary>
        /// Check button whose Down state shows or hides the preview pane and is saved as
        /// ItemList.Note.ShowPreview.
        /// </summary>
        private DevExpress.XtraBars.BarButtonItem m_mnuPreview;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Undoes the static language subscription from InitEvents and the drop registration from
        /// InitDrop. A static event keeps its subscribers reachable, so without this a disposed
        /// list could still receive language changes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                LanguageService.OnLanguageChanged -= new LanguageChangedDlg(LanguageService_OnLanguageChanged);
                PELDEBEX.Client.DragDrop.Facade.removeSupportedDrop(this);
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a top bar with the date-range dropdown, View, Delete, Comments and
        /// Preview; a context menu with View, Delete, Cut, Copy, Paste and Comments; the tree list
        /// filling the middle; and a bottom preview panel under a splitter. Several of the English
        /// captions and hints set here are later replaced by SetMenuCaption and SetMenuHint.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.m_barManager = new DevExpress.XtraBars.BarManager(this.components);
            this.bar1 = new DevExpress.XtraBars.Bar();
            this.m_mnuDateBrowser = new DevExpress.XtraBars.BarButtonItem();
            this.m_ppuDateBrowser = new DevExpress.XtraBars.PopupControlContainer(this.components);
            this.m_mnuOpen = new DevExpress.XtraBars.BarButtonItem();
            this.m_mnuRemove = new DevExpress.XtraBars.BarButtonItem();
            this.m_mnuComment = new DevExpress.XtraBars.BarButtonItem();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.m_mnuCut = new DevExpress.XtraBars.BarButtonItem();
            this.m_mnuCopy = new DevExpress.XtraBars.BarButtonItem();
            this.m_mnuPaste = new DevExpress.XtraBars.BarButtonItem();
            this.m_toolTipController = new DevExpress.Utils.ToolTipController(this.components);
            this.m_timerDate = new System.Windows.Forms.Timer(this.components);
            this.m_barMain = new DevExpress.XtraBars.Bar();
            this.m_ppuMain = new DevExpress.XtraBars.PopupMenu(this.components);
            this.m_lvwList = new ctrlBaseTreeList<NewNoteEventArgs>();
            this.m_picStatusIcon = new DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit();
            this.m_pnlPreview = new DevExpress.XtraEditors.PanelControl();
            this.m_splitterControl = new DevExpress.XtraEditors.SplitterControl();
            this.m_mnuPreview = new DevExpress.XtraBars.BarButtonItem();
            ((System.ComponentModel.ISupportInitialize)(this.m_barManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_ppuDateBrowser)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_ppuMain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_lvwList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_picStatusIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_pnlPreview)).BeginInit();
            this.SuspendLayout();
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point(0, 29);
            this.barDockControlLeft.Size = new System.Drawing.Size(0, 671);
            // 
            // m_barManager
            // 
            this.m_barManager.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.bar1});
            this.m_barManager.Categories.AddRange(new DevExpress.XtraBars.BarManagerCategory[] {
            new DevExpress.XtraBars.BarManagerCategory("Main", new System.Guid("13d93b74-5d9d-46cb-89b8-5265c3580ddd")),
            new DevExpress.XtraBars.BarManagerCategory("Edit", new System.Guid("8c671513-3ec6-4dc7-8e3e-e615ae8901c0"))});
            this.m_barManager.DockControls.Add(this.barDockControlTop);
            this.m_barManager.DockControls.Add(this.barDockControlBottom);
            this.m_barManager.DockControls.Add(this.barDockControlLeft);
            this.m_barManager.DockControls.Add(this.barDockControlRight);
            this.m_barManager.Form = this;
            this.m_barManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.m_mnuOpen,
            this.m_mnuRemove,
            this.m_mnuDateBrowser,
            this.m_mnuCut,
            this.m_mnuCopy,
            this.m_mnuPaste,
            this.m_mnuComment,
            this.m_mnuPreview});
            this.m_barManager.MaxItemId = 10;
            this.m_barManager.ToolTipController = this.m_toolTipController;
            // 
            // bar1
            // 
            this.bar1.BarName = "Main";
            this.bar1.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Top;
            this.bar1.DockCol = 0;
            this.bar1.DockRow = 0;
            this.bar1.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.bar1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.PaintStyle, this.m_mnuDateBrowser, "", true, true, true, 0, null, DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph),
            new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.PaintStyle, this.m_mnuOpen, "", true, true, true, 0, null, DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph),
            new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.PaintStyle, this.m_mnuRemove, "", true, true, true, 0, null, DevExpress.XtraBars.BarItemPaintStyle.Standard),
            new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.PaintStyle, this.m_mnuComment, "", true, true, true, 0, null, DevExpress.XtraBars.BarItemPaintStyle.Standard),
            new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.PaintStyle, this.m_mnuPreview, "", true, true, true, 0, null, DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph)});
            this.bar1.OptionsBar.AllowQuickCustomization = false;
            this.bar1.OptionsBar.UseWholeRow = true;
            this.bar1.Text = "Main";
            // 
            // m_mnuDateBrowser
            // 
            this.m_mnuDateBrowser.ActAsDropDown = true;
            this.m_mnuDateBrowser.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.DropDown;
            this.m_mnuDateBrowser.Caption = "View Date Range";
            this.m_mnuDateBrowser.CategoryGuid = new System.Guid("13d93b74-5d9d-46cb-89b8-5265c3580ddd");
            this.m_mnuDateBrowser.DropDownControl = this.m_ppuDateBrowser;
            this.m_mnuDateBrowser.Hint = "View items of a specific date range";
            this.m_mnuDateBrowser.Id = 5;
            this.m_mnuDateBrowser.Name = "m_mnuDateBrowser";
            this.m_mnuDateBrowser.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            // 
            // m_ppuDateBrowser
            // 
            this.m_ppuDateBrowser.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.m_ppuDateBrowser.Location = new System.Drawing.Point(726, 267);
            this.m_ppuDateBrowser.Manager = this.m_barManager;
            this.m_ppuDateBrowser.Name = "m_ppuDateBrowser";
            this.m_ppuDateBrowser.Size = new System.Drawing.Size(180, 250);
            this.m_ppuDateBrowser.TabIndex = 16;
            this.m_ppuDateBrowser.Visible = false;
            // 
            // m_mnuOpen
            // 
            this.m_mnuOpen.Caption = "&View";
            this.m_mnuOpen.CategoryGuid = new System.Guid("13d93b74-5d9d-46cb-89b8-5265c3580ddd");
            this.m_mnuOpen.Hint = "View";
            this.m_mnuOpen.Id = 0;
            this.m_mnuOpen.Name = "m_mnuOpen";
            this.m_mnuOpen.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            // 
            // m_mnuRemove
            // 
            this.m_mnuRemove.Caption = "&Delete";
            this.m_mnuRemove.CategoryGuid = new System.Guid("13d93b74-5d9d-46cb-89b8-5265c3580ddd");
            this.m_mnuRemove.Hint = "Delete";
            this.m_mnuRemove.Id = 1;
            this.m_mnuRemove.Name = "m_mnuRemove";
            this.m_mnuRemove.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            // 
            // m_mnuComment
            // 
            this.m_mnuComment.Caption = "Co&mments";
            this.m_mnuComment.Id = 8;
            this.m_mnuComment.Name = "m_mnuComment";
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
            this.barDockControlTop.Size = new System.Drawing.Size(1000, 29);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point(0, 700);
            this.barDockControlBottom.Size = new System.Drawing.Size(1000, 0);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point(1000, 29);
            this.barDockControlRight.Size = new System.Drawing.Size(0, 671);
            // 
            // m_mnuCut
            // 
            this.m_mnuCut.Caption = "Cut";
            this.m_mnuCut.CategoryGuid = new System.Guid("8c671513-3ec6-4dc7-8e3e-e615ae8901c0");
            this.m_mnuCut.Id = 9;
            this.m_mnuCut.Name = "m_mnuCut";
            // 
            // m_mnuCopy
            // 
            this.m_mnuCopy.Caption = "&Copy";
            this.m_mnuCopy.CategoryGuid = new System.Guid("8c671513-3ec6-4dc7-8e3e-e615ae8901c0");
            this.m_mnuCopy.Id = 7;
            this.m_mnuCopy.Name = "m_mnuCopy";
            // 
            // m_mnuPaste
            // 
            this.m_mnuPaste.Caption = "&Paste";
            this.m_mnuPaste.CategoryGuid = new System.Guid("8c671513-3ec6-4dc7-8e3e-e615ae8901c0");
            this.m_mnuPaste.Id = 6;
            this.m_mnuPaste.Name = "m_mnuPaste";
            // 
            // m_timerDate
            // 
            this.m_timerDate.Enabled = true;
            this.m_timerDate.Interval = 1000;
            // 
            // m_barMain
            // 
            this.m_barMain.BarName = "Main";
            this.m_barMain.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Top;
            this.m_barMain.DockCol = 0;
            this.m_barMain.DockRow = 0;
            this.m_barMain.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.m_barMain.OptionsBar.AllowQuickCustomization = false;
            this.m_barMain.OptionsBar.UseWholeRow = true;
            this.m_barMain.Text = "Main";
            // 
            // m_ppuMain
            // 
            this.m_ppuMain.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.m_mnuOpen),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_mnuRemove),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_mnuCut, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_mnuCopy),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_mnuPaste),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_mnuComment, true)});
            this.m_ppuMain.Manager = this.m_barManager;
            this.m_ppuMain.Name = "m_ppuMain";
            // 
            // m_lvwList
            // 
            this.m_lvwList.Appearance.Empty.BackColor = System.Drawing.Color.FromArgb(236, 246, 255);
            this.m_lvwList.Appearance.Empty.Options.UseBackColor = true;
            this.m_lvwList.Appearance.EvenRow.BackColor = System.Drawing.Color.FromArgb(236, 246, 255);
            this.m_lvwList.Appearance.EvenRow.BorderColor = System.Drawing.Color.FromArgb(236, 246, 255);
            this.m_lvwList.Appearance.EvenRow.ForeColor = System.Drawing.Color.Black;
            this.m_lvwList.Appearance.EvenRow.Options.UseBackColor = true;
            this.m_lvwList.Appearance.EvenRow.Options.UseBorderColor = true;
            this.m_lvwList.Appearance.EvenRow.Options.UseForeColor = true;
            this.m_lvwList.Appearance.FocusedCell.BackColor = System.Drawing.Color.White;
            this.m_lvwList.Appearance.FocusedCell.ForeColor = System.Drawing.Color.Black;
            this.m_lvwList.Appearance.FocusedCell.Options.UseBackColor = true;
            this.m_lvwList.Appearance.FocusedCell.Options.UseForeColor = true;
            this.m_lvwList.Appearance.FocusedRow.BackColor = System.Drawing.Color.FromArgb(38, 109, 189);
            this.m_lvwList.Appearance.FocusedRow.BorderColor = System.Drawing.Color.FromArgb(59, 139, 206);
            this.m_lvwList.Appearance.FocusedRow.ForeColor = System.Drawing.Color.White;
            this.m_lvwList.Appearance.FocusedRow.Options.UseBackColor = true;
            this.m_lvwList.Appearance.FocusedRow.Options.UseBorderColor = true;
            this.m_lvwList.Appearance.FocusedRow.Options.UseForeColor = true;
            this.m_lvwList.Appearance.FooterPanel.BackColor = System.Drawing.Color.FromArgb(104, 184, 251);
            this.m_lvwList.Appearance.FooterPanel.BorderColor = System.Drawing.Color.FromArgb(104, 184, 251);
            this.m_lvwList.Appearance.FooterPanel.ForeColor = System.Drawing.Color.Black;
            this.m_lvwList.Appearance.FooterPanel.Options.UseBackColor = true;
            this.m_lvwList.Appearance.FooterPanel.Options.UseBorderColor = true;
            this.m_lvwList.Appearance.FooterPanel.Options.UseForeColor = true;
            this.m_lvwList.Appearance.GroupButton.BackColor = System.Drawing.Color.FromArgb(104, 184, 251);
            this.m_lvwList.Appearance.GroupButton.BorderColor = System.Drawing.Color.FromArgb(104, 184, 251);
            this.m_lvwList.Appearance.GroupButton.Options.UseBackColor = true;
            this.m_lvwList.Appearance.GroupButton.Options.UseBorderColor = true;
            this.m_lvwList.Appearance.GroupFooter.BackColor = System.Drawing.Color.FromArgb(170, 216, 254);
            this.m_lvwList.Appearance.GroupFooter.BorderColor = System.Drawing.Color.FromArgb(170, 216, 254);
            this.m_lvwList.Appearance.GroupFooter.ForeColor = System.Drawing.Color.Black;
            this.m_lvwList.Appearance.GroupFooter.Options.UseBackColor = true;
            this.m_lvwList.Appearance.GroupFooter.Options.UseBorderColor = true;
            this.m_lvwList.Appearance.GroupFooter.Options.UseForeColor = true;
            this.m_lvwList.Appearance.HideSelectionRow.BackColor = System.Drawing.Color.FromArgb(105, 170, 225);
            this.m_lvwList.Appearance.HideSelectionRow.BorderColor = System.Drawing.Color.FromArgb(83, 155, 215);
            this.m_lvwList.Appearance.HideSelectionRow.ForeColor = System.Drawing.Color.FromArgb(236, 246, 255);
            this.m_lvwList.Appearance.HideSelectionRow.Options.UseBackColor = true;
            this.m_lvwList.Appearance.HideSelectionRow.Options.UseBorderColor = true;
            this.m_lvwList.Appearance.HideSelectionRow.Options.UseForeColor = true;
            this.m_lvwList.Appearance.HorzLine.BackColor = System.Drawing.Color.FromArgb(104, 184, 251);
            this.m_lvwList.Appearance.HorzLine.Options.UseBackColor = true;
            this.m_lvwList.Appearance.OddRow.BackColor = System.Drawing.Color.FromArgb(247, 251, 255);
            this.m_lvwList.Appearance.OddRow.BorderColor = System.Drawing.Color.FromArgb(247, 251, 255);
            this.m_lvwList.Appearance.OddRow.ForeColor = System.Drawing.Color.Black;
            this.m_lvwList.Appearance.OddRow.Options.UseBackColor = true;
            this.m_lvwList.Appearance.OddRow.Options.UseBorderColor = true;
            this.m_lvwList.Appearance.OddRow.Options.UseForeColor = true;
            this.m_lvwList.Appearance.Preview.ForeColor = System.Drawing.Color.FromArgb(83, 155, 215);
            this.m_lvwList.Appearance.Preview.Options.UseForeColor = true;
            this.m_lvwList.Appearance.Row.BackColor = System.Drawing.Color.FromArgb(247, 251, 255);
            this.m_lvwList.Appearance.Row.ForeColor = System.Drawing.Color.Black;
            this.m_lvwList.Appearance.Row.Options.UseBackColor = true;
            this.m_lvwList.Appearance.Row.Options.UseForeColor = true;
            this.m_lvwList.Appearance.SelectedRow.BackColor = System.Drawing.Color.FromArgb(83, 155, 215);
            this.m_lvwList.Appearance.SelectedRow.ForeColor = System.Drawing.Color.White;
            this.m_lvwList.Appearance.SelectedRow.Options.UseBackColor = true;
            this.m_lvwList.Appearance.SelectedRow.Options.UseForeColor = true;
            this.m_lvwList.Appearance.TreeLine.BackColor = System.Drawing.Color.FromArgb(59, 133, 195);
            this.m_lvwList.Appearance.TreeLine.Options.UseBackColor = true;
            this.m_lvwList.Appearance.VertLine.BackColor = System.Drawing.Color.FromArgb(104, 184, 251);
            this.m_lvwList.Appearance.VertLine.Options.UseBackColor = true;
            this.m_lvwList.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.m_lvwList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_lvwList.Location = new System.Drawing.Point(0, 29);
            this.m_lvwList.Name = "m_lvwList";
            this.m_lvwList.OptionsBehavior.AutoMoveRowFocus = true;
            this.m_lvwList.OptionsBehavior.Editable = false;
            this.m_lvwList.OptionsBehavior.MoveOnEdit = false;
            this.m_lvwList.OptionsBehavior.ResizeNodes = false;
            this.m_lvwList.OptionsMenu.EnableColumnMenu = false;
            this.m_lvwList.OptionsMenu.EnableFooterMenu = false;
            this.m_lvwList.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.m_lvwList.OptionsSelection.MultiSelect = true;
            this.m_lvwList.OptionsView.AutoCalcPreviewLineCount = true;
            this.m_lvwList.OptionsView.EnableAppearanceEvenRow = true;
            this.m_lvwList.OptionsView.EnableAppearanceOddRow = true;
            this.m_lvwList.OptionsView.ShowButtons = false;
            this.m_lvwList.OptionsView.ShowFocusedFrame = false;
            this.m_lvwList.OptionsView.ShowIndicator = false;
            this.m_lvwList.OptionsView.ShowPreview = true;
            this.m_lvwList.OptionsView.ShowRoot = false;
            this.m_lvwList.OptionsView.ShowVertLines = false;
            this.m_lvwList.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.m_picStatusIcon});
            this.m_lvwList.ShowButtonMode = DevExpress.XtraTreeList.ShowButtonModeEnum.ShowForFocusedCell;
            this.m_lvwList.Size = new System.Drawing.Size(1000, 352);
            this.m_lvwList.TabIndex = 17;
            // 
            // m_picStatusIcon
            // 
            this.m_picStatusIcon.Name = "m_picStatusIcon";
            // 
            // m_pnlPreview
            // 
            this.m_pnlPreview.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_pnlPreview.Location = new System.Drawing.Point(0, 386);
            this.m_pnlPreview.Name = "m_pnlPreview";
            this.m_pnlPreview.Size = new System.Drawing.Size(1000, 314);
            this.m_pnlPreview.TabIndex = 22;
            // 
            // m_splitterControl
            // 
            this.m_splitterControl.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_splitterControl.Location = new System.Drawing.Point(0, 381);
            this.m_splitterControl.Name = "splitterControl1";
            this.m_splitterControl.Size = new System.Drawing.Size(1000, 5);
            this.m_splitterControl.TabIndex = 23;
            this.m_splitterControl.TabStop = false;
            // 
            // m_mnuPreview
            // 
            this.m_mnuPreview.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.m_mnuPreview.Caption = "&Preview";
            this.m_mnuPreview.Id = 2;
            this.m_mnuPreview.Name = "m_mnuPreview";
            // 
            // ctrlNoteList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_ppuDateBrowser);
            this.Controls.Add(this.m_lvwList);
            this.Controls.Add(this.m_splitterControl);
            this.Controls.Add(this.m_pnlPreview);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Name = "ctrlNoteList";
            this.Size = new System.Drawing.Size(1000, 700);
            ((System.ComponentModel.ISupportInitialize)(this.m_barManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_ppuDateBrowser)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_ppuMain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_lvwList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_picStatusIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_pnlPreview)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        #region Fields
        /// <summary>
        /// Request from the last Load action, null until one arrives. Refresh, drop, cut, copy and
        /// paste-move read Entities[0] and ParentEntity from it, and several handlers return early
        /// when it is null or holds no entities.
        /// </summary>
        private MultiEntityArgs m_lastRequest;
        /// <summary>
        /// Image index drawn into the Note column header by m_lvwList_CustomDrawColumnHeader while
        /// that column is unsorted.
        /// </summary>
        private int m_indexNoteHeader;
        /// <summary>
        /// Date-range picker module shown inside m_ppuDateBrowser; its DateChanged and Close events
        /// are handled by this control.
        /// </summary>
        private IModule m_modDateBrowser;
        /// <summary>
        /// Viewer module created the first time the preview is switched on, then kept and only
        /// hidden when preview is switched off.
        /// </summary>
        private IModule m_modNotePreview;
        /// <summary>
        /// Created once on the first load and reused for every later RefreshData.
        /// </summary>
        private QueryWorker m_queryWorker;
        /// <summary>
        /// Cached so the delegate used to marshal preview completion onto the UI thread is built
        /// only once.
        /// </summary>
        private CompleteDelegate m_completeDlg;
        private ExceptionDelegate m_exceptionDlg;
        /// <summary>
        /// Note most recently requested for preview, or null when nothing is focused. The progress
        /// handler reads it for the loading caption.
        /// </summary>
        private NewNoteEventArgs m_previewArgs;
        /// <summary>
        /// Download in progress for the preview, if any. Completion sets it back to null, so the
        /// next Preview that needs a download builds a fresh worker.
        /// </summary>
        private DownloadWorker m_previewWorker;
        /// <summary>
        /// Day of the last refresh, in local time. The date timer compares the current day against
        /// it to detect midnight.
        /// </summary>
        private DateTime m_curTime = DateTime.Now;
        /// <summary>
        /// Set once the tree list has been loaded and the query worker wired up; OnLoad and
        /// LoadSync both do that setup only while it is false.
        /// </summary>
        private bool m_isLoaded = false;
        /// <summary>
        /// Guard so m_mnuPreview_DownChanged does not run again while it is already changing the
        /// layout; a Down change made during that time is not acted on.
        /// </summary>
        private bool m_isSwitchingPreview = false;

        /// <summary>
        /// Matches the worker completion arguments, so OnComplete can be invoked with the same
        /// values through BeginInvoke.
        /// </summary>
        private delegate void CompleteDelegate(bool ifSuccessful, List<NewNoteEventArgs> ret);
        private delegate void ExceptionDelegate(string message);
        #endregion

        #region Constructor
        /// <summary>
        /// Field initializers run before the constructor body, so the server proxy is already set
        /// when the handlers below first use it.
        /// </summary>
        private readonly IClientImpl m_server = ServerProvider.Server;
        /// <summary>
        /// Order matters: InitControls creates m_modDateBrowser, which RegisterHandlers then
        /// subscribes to. InitEvents comes after InitControls, so the DownChanged handler is not
        /// yet attached when InitControls restores the preview state.
        /// </summary>
        public ctrlNoteList()
        {
            InitializeComponent();

            InitControls();
            InitEvents();
            RegisterHandlers();
            InitDrop();
        }

        /// <summary>
        /// Sets icons, the context menu and drag support, and hosts the date browser. It then
        /// applies localized captions and restores the saved date range and preview state.
        /// </summary>
        private void InitControls()
        {
            SuspendLayout();

            //icon
            m_barManager.Images = ControlIconList.ImageList;
            m_mnuOpen.ImageIndex = ControlIconList.Open;
            m_mnuRemove.ImageIndex = ControlIconList.Remove;
            m_mnuCopy.ImageIndex = ControlIconList.Copy;
            m_mnuCut.ImageIndex = ControlIconList.NewUpload;
            m_mnuPaste.ImageIndex = ControlIconList.Paste;
            m_indexNoteHeader = ControlIconList.Note;
            m_mnuComment.ImageIndex = ControlIconList.Comment;
            m_mnuDateBrowser.ImageIndex = ControlIconList.Date;
            m_mnuPreview.ImageIndex = ControlIconList.MoveDown;

            //set Menu
            m_lvwList.EnableKeyEvents = true;
            // Right-clicking the list opens m_ppuMain; its BeforePopup handler updates the Paste
            // item each time.
            m_barManager.SetPopupContextMenu(m_lvwList, m_ppuMain);
            m_lvwList.OptionsBehavior.DragNodes = true;

            //load DateBrowser
            m_modDateBrowser = ModuleInfoCollection.InstanceOf()["DateBrowser.Modules.ctrlDateBrowser"].CreateModule(this);
            m_modDateBrowser.ShowUI(false, m_ppuDateBrowser);
            m_modDateBrowser.PerformAction("DateBrowser.SupportedKeys.Load", this, null);

            SetMenuCaption();
            SetMenuHint();

            //prepare preview
            m_splitterControl.Visible = false;
            m_pnlPreview.Visible = false;

            ResumeLayout(false);

            // Runs after SetMenuCaption, so the dropdown shows the saved date range rather than
            // the localized label.
            m_mnuDateBrowser.Caption = ItemList.Note.DateValue.ToString();
            m_mnuPreview.Down = ItemList.Note.ShowPreview;
            // DownChanged is not subscribed yet at this point, so the handler is called directly
            // to apply the restored setting. It ignores both arguments, which makes the nulls
            // harmless.
            m_mnuPreview_DownChanged(null, null);
        }

        /// <summary>
        /// Connects list, drag, menu, timer, popup, size and language events to their handlers. The
        /// language subscription is static and is removed again in Dispose.
        /// </summary>
        private void InitEvents()
        {
            m_lvwList.AsyncFocusedNodeChanged += new ctrlBaseTreeList<NewNoteEventArgs>.FocusedNodeChangedDlg(m_lvwList_AsyncFocusedNodeChanged);
            m_lvwList.AsyncSelectionChanged += new ctrlBaseTreeList<NewNoteEventArgs>.SelectionChangedDlg(m_lvwList_SelectionChanged);
            m_lvwList.CustomDrawColumnHeader += new CustomDrawColumnHeaderEventHandler(m_lvwList_CustomDrawColumnHeader);
            m_lvwList.KeyOpen += new ctrlBaseTreeList<NewNoteEventArgs>.NodeEventDlg(m_lvwList_KeyOpen);
            m_lvwList.KeyDelete += new ctrlBaseTreeList<NewNoteEventArgs>.NodeEventDlg(m_lvwList_KeyDelete);

            m_lvwList.DragDrop += new System.Windows.Forms.DragEventHandler(m_lvwList_DragDrop);
            m_lvwList.DragEnter += new DragEventHandler(m_lvwList_DragEnter);
            m_lvwList.DragOver += new System.Windows.Forms.DragEventHandler(m_lvwList_DragOver);
            m_lvwList.DragLeave += new System.EventHandler(this.m_lvwList_DragLeave);

            m_mnuOpen.ItemClick += new ItemClickEventHandler(menu_ItemClick);
            m_mnuRemove.ItemClick += new ItemClickEventHandler(menu_ItemClick);
            m_mnuCopy.ItemClick += new ItemClickEventHandler(menu_ItemClick);
            m_mnuCut.ItemClick += new ItemClickEventHandler(menu_ItemClick);
            m_mnuPaste.ItemClick += new ItemClickEventHandler(menu_ItemClick);
            m_mnuComment.ItemClick += new ItemClickEventHandler(menu_ItemClick);
            m_mnuPreview.DownChanged += new ItemClickEventHandler(m_mnuPreview_DownChanged);
            m_timerDate.Tick += new EventHandler(m_timerDate_Tick);
            m_ppuMain.BeforePopup += new System.ComponentModel.CancelEventHandler(m_ppuMain_BeforePopup);

            // Lets the preview be switched off automatically when the list has been squeezed to no
            // height.
            SizeChanged += new EventHandler(ctrlNoteList_SizeChanged);

            LanguageService.OnLanguageChanged += new LanguageChangedDlg(LanguageService_OnLanguageChanged);
        }
        /// <summary>
        /// When the preview pane grows until the list has no height left, preview is turned off.
        /// Through DownChanged that hides the pane and splitter and gives the space back to the
        /// list.
        /// </summary>
        void ctrlNoteList_SizeChanged(object sender, EventArgs e)
        {
            if (m_mnuPreview.Down && m_lvwList.Height <= 0) 
                m_mnuPreview.Down = false;
        }
        /// <summary>
        /// Subscriptions made here are undone only in part by DisposeModule. The date browser
        /// events stay registered.
        /// </summary>
        public override void RegisterHandlers()
        {
            // Load carries a MultiEntityArgs that selects the entity whose notes are listed; Move
            // carries a MoveEventArgs for OnMove.
            AddSupportedAction("Note.ListPanel.SupportedKeys.Load", OnLoad);
            AddSupportedAction("Note.ListPanel.SupportedKeys.Move", OnMove);

            // OnUpdateDateEdit also checks that the sender is this control's own date browser
            // before acting.
            m_modDateBrowser.AddSupportedEvent("DateBrowser.EventKeys.DateChanged", OnUpdateDateEdit);
            m_modDateBrowser.AddSupportedEvent("DateBrowser.EventKeys.Close", OnClose);

            // Note creation and update events come from the default module, so notes changed
            // anywhere in the client reach this list.
            ModuleInfoCollection.DefaultModule.AddSupportedEvent("Note.Action.EventKeys.NewNote", OnNewNoteItem);
            ModuleInfoCollection.DefaultModule.AddSupportedEvent("Note.Action.EventKeys.UpdateNote", OnUpdateNoteItem);

            ModuleInfoCollection.DefaultModule.AddSupportedEvent("Default.EventKeys.ItemUpdated", OnItemUpdated);
            ModuleInfoCollection.DefaultModule.AddSupportedEvent("Synchronization.EventKeys.ItemSync", OnItemSync);
        }

        public ctrlBaseTreeList<NewNoteEventArgs> TreeList { get { return m_lvwList; } }

        public void InitArgs()
        {
            //Nothing
        }

        /// <summary>
        /// Fills one list row from a note and always returns true. Column names must match those in
        /// GetDataTable. A note with a CommentId gets the NoteComment icon, otherwise the plain
        /// Note icon, and both dates are shown in local time.
        /// </summary>
        public bool GetDataRow(NewNoteEventArgs args, DataRow row)
        {
            int iconIndex;

            row["UID"] = args.UID;
            row["ParentID"] = args.ParentID;
            row["ImageIndex"] = args.ImageIndex;
            
            iconIndex = (args.CommentId != Guid.Empty) ? ControlIconList.NoteComment : ControlIconList.Note;
            row["Note"] = ControlIconList.ImageList.Images[iconIndex];
            row["Subject"] = args.Note.Subject;
            //CreatedBy
            if (args.Note.OwnerId == Guid.Empty) row["CreatedBy"] = "";
            else
            {
                UserItem user = UserDB.UserFromUserId(args.Note.OwnerId);
                row["CreatedBy"] = (user == null) ? "Unknown" : user.ToString();
            }
            row["ModifiedOn"] = args.Note.ModifiedOn.ToLocalTime();
            row["CreatedOn"] = args.Note.CreatedOn.ToLocalTime();
            //CheckedOut
            if (args.Note.CheckoutUserId != Guid.Empty)
            {
                if (args.Note.CheckoutUserId == Global.Global.LoginUserId)
                    row["StatusIcon"] = ShellIconList.InstanceOf().ImageList.Images[ShellIconList.Tick];
                else
                    row["StatusIcon"] = ShellIconList.InstanceOf().ImageList.Images[ShellIconList.TickBlue];
            }
            else
                row["StatusIcon"] = DBNull.Value;
            //Assigned To
            if (args.Note.CheckoutUserId == Guid.Empty) row["CheckedOut"] = "";
            else
            {
                UserItem user = UserDB.UserFromUserId(args.Note.CheckoutUserId);
                row["CheckedOut"] = (user == null) ? "Unknown" : user.ToString();
            }
            return true;
        }

        /// <summary>
        /// Defines the schema that GetDataRow fills and CustomizeColumns and SetColName index by
        /// name. UID is a string primary key, so a second row with the same UID would violate the
        /// key.
        /// </summary>
        public DataTable GetDataTable()
        {
            DataTable table = new DataTable("NoteList");
            table.PrimaryKey = new DataColumn[] { table.Columns.Add("UID", typeof(string)) };
            table.Columns.Add("ParentID", typeof(string));
            table.Columns.Add("ImageIndex", typeof(int));
            table.Columns.Add("Note", typeof(Image));
            table.Columns.Add("Subject", typeof(string));
            table.Columns.Add("StatusIcon", typeof(Image));
            table.Columns.Add("CheckedOut", typeof(string));
            table.Columns.Add("CreatedOn", typeof(DateTime));
            table.Columns.Add("ModifiedOn", typeof(DateTime));
            table.Columns.Add("CreatedBy", typeof(string));
            return table;
        }

        /// <summary>
        /// Turns Note and StatusIcon into fixed 20-pixel picture columns with blank captions that
        /// cannot be focused, edited, moved or resized. Subject, CreatedBy and CheckedOut get
        /// widths, and both dates use the "g" format, which is short date plus short time in the
        /// current culture. The English captions set here are replaced by SetColName right after
        /// the first load.
        /// </summary>
        public void CustomizeColumns()
        {
            RepositoryItemPictureEdit noteEdit = new RepositoryItemPictureEdit();
            noteEdit.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            noteEdit.SizeMode = DevExpress.XtraEditors.Controls.PictureSizeMode.Clip;
            noteEdit.Name = "picNote";
            m_lvwList.Columns["Note"].ColumnEdit = noteEdit;
            m_lvwList.Columns["Note"].Caption = " ";
            m_lvwList.Columns["Note"].Width = 20;
            m_lvwList.Columns["Note"].OptionsColumn.AllowEdit = false;
            m_lvwList.Columns["Note"].OptionsColumn.AllowFocus = false;
            m_lvwList.Columns["Note"].OptionsColumn.AllowMove = false;
            m_lvwList.Columns["Note"].OptionsColumn.AllowMoveToCustomizationForm = false;
            m_lvwList.Columns["Note"].OptionsColumn.AllowSize = false;
            m_lvwList.Columns["Note"].OptionsColumn.AllowSort = false;
            m_lvwList.Columns["Note"].OptionsColumn.FixedWidth = true;
            m_lvwList.Columns["Note"].OptionsColumn.ReadOnly = true;
            m_lvwList.Columns["Note"].OptionsColumn.ShowInCustomizationForm = false;

            m_lvwList.Columns["Subject"].Caption = "Subject";
            m_lvwList.Columns["Subject"].Width = 200;

            m_lvwList.Columns["CreatedBy"].Caption = "Created By";
            m_lvwList.Columns["CreatedBy"].Width = 100;

            // A fresh picture editor is bound to StatusIcon. Unlike Note, this column does not
            // turn sorting off.
            m_picStatusIcon = new RepositoryItemPictureEdit();
            m_picStatusIcon.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            m_picStatusIcon.SizeMode = DevExpress.XtraEditors.Controls.PictureSizeMode.Clip;
            m_picStatusIcon.Name = "m_picStatusIcon";
            m_lvwList.Columns["StatusIcon"].Caption = " ";
            m_lvwList.Columns["StatusIcon"].ColumnEdit = m_picStatusIcon;
            m_lvwList.Columns["StatusIcon"].Width = 20;
            m_lvwList.Columns["StatusIcon"].OptionsColumn.AllowEdit = false;
            m_lvwList.Columns["StatusIcon"].OptionsColumn.AllowFocus = false;
            m_lvwList.Columns["StatusIcon"].OptionsColumn.AllowMove = false;
            m_lvwList.Columns["StatusIcon"].OptionsColumn.AllowMoveToCustomizationForm = false;
            m_lvwList.Columns["StatusIcon"].OptionsColumn.AllowSize = false;
            m_lvwList.Columns["StatusIcon"].OptionsColumn.FixedWidth = true;
            m_lvwList.Columns["StatusIcon"].OptionsColumn.ReadOnly = true;
            m_lvwList.Columns["StatusIcon"].OptionsColumn.ShowInCustomizationForm = false;

            m_lvwList.Columns["CheckedOut"].Caption = "Checked Out";
            m_lvwList.Columns["CheckedOut"].Width = 100;

            m_lvwList.Columns["CreatedOn"].Caption = "Creation Date";
            m_lvwList.Columns["CreatedOn"].Format.FormatType = DevExpress.Utils.FormatType.DateTime;
            m_lvwList.Columns["CreatedOn"].Format.FormatString = "g";

            m_lvwList.Columns["ModifiedOn"].Caption = "Modified Date";
            m_lvwList.Columns["ModifiedOn"].Format.FormatType = DevExpress.Utils.FormatType.DateTime;
            m_lvwList.Columns["ModifiedOn"].Format.FormatString = "g";
        }

        /// <summary>
        /// Every note handed to the list is shown; no per-row filtering.
        /// </summary>
        public bool IsArgsVisible(NewNoteEventArgs args)
        {
            return true;
        }

        public bool IsFilteringAllowed()
        {
            return false;
        }
        #endregion // Constructor

        #region Event Handlers
        /// <summary>
        /// Re-runs the query for the current request without taking a new one; used when a sync
        /// touches the listed entity. Its first-time setup matches OnLoad, so whichever of the two
        /// runs first wires up the query worker.
        /// </summary>
        private void LoadSync()
        {
            if (!m_isLoaded)
            {
                m_lvwList.LoadData(this);
                SetColName();

                m_queryWorker = new QueryWorker(m_lvwList);
                m_queryWorker.WorkerException += new AsyncWorker<QueryParam, IList<NewNoteEventArgs>>.WorkerExceptionDelegate(m_queryWorker_WorkerException);
                m_queryWorker.WorkerCompleted += new AsyncWorker<QueryParam, IList<NewNoteEventArgs>>.WorkerCompletedDelegate(m_queryWorker_WorkerCompleted);

                m_isLoaded = true;
            }

            //load data after it is activated then loaded
            if (m_lastRequest == null || m_lastRequest.Entities.Length == 0) return;

            m_lvwList.ResetAll();
            //set data
            if (m_lastRequest.Entities.Length != 0)
            {
                RefreshData();
            }
            //fix up sorting
            if (m_lvwList.SortedColumnCount == 0)
                m_lvwList.Columns["ModifiedOn"].SortOrder = System.Windows.Forms.SortOrder.Descending;
        }
        /// <summary>
        /// Handles the Load action. It does the one-time tree list setup, then ignores a request
        /// that Equals the previous one, so activating the same selection again does not reset or
        /// re-query the list. An empty request is stored and clears the list without starting a
        /// query. It always returns null.
        /// </summary>
        private EventArgs OnLoad(string key, object sender, EventArgs e)
        {
            //load data
            if (!m_isLoaded)
            {
                m_lvwList.LoadData(this);
                SetColName();

                m_queryWorker = new QueryWorker(m_lvwList);
                m_queryWorker.WorkerException += new AsyncWorker<QueryParam, IList<NewNoteEventArgs>>.WorkerExceptionDelegate(m_queryWorker_WorkerException);
                m_queryWorker.WorkerCompleted += new AsyncWorker<QueryParam, IList<NewNoteEventArgs>>.WorkerCompletedDelegate(m_queryWorker_WorkerCompleted);

                m_isLoaded = true;
            }

            //check if it's first call
            MultiEntityArgs args = (MultiEntityArgs)e;
            if (m_lastRequest != null && args.Equals(m_lastRequest)) return null;
            // Stored before the query starts; RefreshData and all later handlers read this copy.
            m_lastRequest = args;
            
            //set data
            m_lvwList.ResetAll();
            if (args.Entities.Length != 0)
            {
                RefreshData();
            }
            //fix up sorting
            if (m_lvwList.SortedColumnCount == 0)
                m_lvwList.Columns["ModifiedOn"].SortOrder = System.Windows.Forms.SortOrder.Descending;
            return null;
        }

        /// <summary>
        /// When the query did not succeed nothing is changed here. Otherwise the button update and
        /// the jump to the top row are posted to the UI thread with BeginInvoke.
        /// </summary>
        private void m_queryWorker_WorkerCompleted(object sender, bool ifSuccessful, IList<NewNoteEventArgs> ret)
        {
            if (!ifSuccessful) return;
            BeginInvoke(new System.Windows.Forms.MethodInvoker(delegate {
                //set buttons
                SetButtons();
                //move focus to position of top
                m_lvwList.MoveFocusToTop();
            }));
        }

        /// <summary>
        /// Logs the failure and shows its message under a localized caption, with no owner window.
        /// </summary>
        private void m_queryWorker_WorkerException(object sender, Exception ex)
        {
            m_logger.Error("Failed to load NoteList data!", ex);
            String caption = LanguageService.GetString("Common.Dialog.12");
            PELDEBEXMessageBox.Show(ex.Message, caption);//no owner
        }

        /// <summary>
        /// Refreshes when the new note is related to the listed entity. It checks each relation's
        /// LeftId and LeftType against either the request's parent entity or its first entity. For
        /// example, a note related to the project shown as ParentEntity refreshes the list even if
        /// it is not tied to Entities[0]. The loop stops after the first match, so at most one
        /// refresh is triggered.
        /// </summary>
        private EventArgs OnNewNoteItem(string key, object sender, EventArgs e)
        {
            if (m_lastRequest == null || m_lastRequest.Entities.Length == 0) 
                return null;
            
            NewNoteEventArgs args = (NewNoteEventArgs)e;

            IList<ItemRelation> relations;
            try
            {
                // Server lookup of every relation of the new note; a failure here is logged and
                // shown rather than passed on.
                relations = m_server.ItemRelationDB.ListAll(ItemType.NOTE, args.Note.Id);
                foreach (ItemRelation r in relations)
                {
                    if (((m_lastRequest.ParentEntity != null 
                            && m_lastRequest.ParentEntity.Id == r.LeftId
                            && m_lastRequest.ParentEntity.EntityType == r.LeftType
                                ) ||
                        (m_lastRequest.Entities[0].Id == r.LeftId
                            && m_lastRequest.Entities[0].EntityType == r.LeftType
                                )))
                    {
                        RefreshData();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.Error(ex);
                String caption = LanguageService.GetString("Common.Dialog.16");//no owner
                PELDEBEXMessageBox.Show(ex.Message, caption);
            }
            return null;
        }
        /// <summary>
        /// Only notes already in the list are affected; any other UID is ignored.
        /// </summary>
        private EventArgs OnUpdateNoteItem(string key, object sender, EventArgs e)
        {
            if (m_lastRequest == null)
                return null;

            NewNoteEventArgs args = (NewNoteEventArgs)e;
            NewNoteEventArgs nodeArgs = m_lvwList.FindArgs(args.UID);
            if (nodeArgs == null) return null;
            // The cached file of the old version is deleted and the path cleared, so a later
            // preview has to download the updated file instead of showing the stale copy.
            if (Disk.IsValidFile(nodeArgs.BinaryFilePath))
            {
                File.Delete(nodeArgs.BinaryFilePath);
                nodeArgs.BinaryFilePath = null;
            }
            m_lvwList.UpdateArgs(args, false, true);

            return null;
        }

        /// <summary>
        /// Reacts only to synced NOTE items, and only when one of their relations points at the
        /// first requested entity; the parent entity is not checked here. A match re-runs the
        /// current query through LoadSync.
        /// </summary>
        private EventArgs OnItemSync(string key, object sender, EventArgs e)
        {
            if (m_lastRequest == null || m_lastRequest.Entities.Length == 0)
                return null;

            SyncEventArgs args = (SyncEventArgs)e;
            if (args.ItemSyncRecord.ItemType != ItemType.NOTE)
                return null;

            try
            {
                foreach (ItemRelation relation in args.ItemSyncRecord.ItemRelations)
                {
                    if (((m_lastRequest.Entities[0].Id == relation.LeftId
                        && m_lastRequest.Entities[0].EntityType == relation.LeftType)))
                    {
                        LoadSync();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.Error(ex);
                String caption = LanguageService.GetString("Common.Dialog.24");//no owner
                PELDEBEXMessageBox.Show(ex.Message, caption);
            }
            return null;
        }
        /// <summary>
        /// Applies a range picked in this control's own date browser; events from any other sender
        /// are ignored. The range becomes the button caption, is saved in the client config and is
        /// then used by RefreshData through DateFrom and DateTo.
        /// </summary>
        private EventArgs OnUpdateDateEdit(string key, object sender, EventArgs e)
        {
            if (sender != m_modDateBrowser) return null;
            DateChangedEventArgs args = (DateChangedEventArgs)e;
            m_mnuDateBrowser.Caption = args.Value.ToString();
            ItemList.Note.DateValue = args.Value;

            ItemList.instanceOf().SaveConfig();

            RefreshData();
            return null;
        }
        /// <summary>
        /// The date browser asks to close, so the dropdown popup is hidden.
        /// </summary>
        private EventArgs OnClose(string key, object sender, EventArgs e)
        {
            m_ppuDateBrowser.HidePopup();
            return null;
        }

        /// <summary>
        /// Patches rows in place for notes already listed, one field per update type. The type test
        /// is an exact match, so only ItemUpdatedEventArgs of NewNoteEventArgs is handled. Notes
        /// not listed are checked against Entities[0] through their relations. Example: three
        /// updated notes, two listed and one newly related, gives two row patches and then a single
        /// RefreshData after the loop.
        /// </summary>
        private EventArgs OnItemUpdated(string key, object sender, EventArgs e)
        {
            if (e.GetType() != typeof(ItemUpdatedEventArgs<NewNoteEventArgs>))
                return null;
            ItemUpdatedEventArgs<NewNoteEventArgs> args =
                (ItemUpdatedEventArgs<NewNoteEventArgs>)e;
            bool needRefresh = false;
            for (int i = 0; i < args.Args.Count; ++i)
            {
                NewNoteEventArgs arg = args.Args[i];
                NewNoteEventArgs item = m_lvwList.FindArgs(arg.UID);
                if (item == null)
                {
                    if (m_lastRequest == null || m_lastRequest.Entities.Length == 0)
                        continue;
                    //Check if the updated item belongs to the current entity
                    IList<ItemRelation> relations = m_server.ItemRelationDB.ListAll(
                        ItemType.NOTE, arg.Note.Id);
                    foreach (ItemRelation relation in relations)
                    {
                        if (m_lastRequest.Entities[0].Id == relation.LeftId
                            && m_lastRequest.Entities[0].EntityType == relation.LeftType)
                        {
                            needRefresh = true;
                            break;
                        }
                    }
                    continue;
                }
                switch (args.Type)
                {
                    case ItemUpdatedType.COMMENT:
                        item.CommentId = arg.CommentId;
                        m_lvwList.UpdateArgs(item, false, true);
                        break;
                    // A file update also marks the note read; the row is refreshed in both
                    // branches with the same flags.
                    case ItemUpdatedType.FILE:
                        item.BinaryFilePath = arg.BinaryFilePath;
                        if (!item.IsRead)
                        {
                            item.IsRead = true;
                            m_lvwList.UpdateArgs(item, false, false);
                        }
                        else
                            m_lvwList.UpdateArgs(item, false, false);
                        break;
                    case ItemUpdatedType.KNOWN:
                        item.IsKnown = arg.IsKnown;
                        m_lvwList.UpdateArgs(item, true, false);
                        break;
                    case ItemUpdatedType.READ:
                        item.IsRead = arg.IsRead;
                        m_lvwList.UpdateArgs(item, false, false);
                        break;
                }
            }
            if (needRefresh)
                RefreshData();
            return null;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// True only when the last request's parent entity is a project whose ShareItems flag is
        /// set; otherwise false, including when there is no request.
        /// </summary>
        private bool ShareItem
        {
            get
            {
                if (m_lastRequest != null && m_lastRequest.ParentEntity.EntityType == EntityType.PROJECT)
                {
                    Guid id = m_lastRequest.ParentEntity.Id;
                    ProjectItem project = ProjectDB.ProjectFromProjectId(id);
                    return project.ShareItems;
                }
                return false;
            }
        }

        /// <summary>
        /// Clears the list and starts an asynchronous query for the current request and date range.
        /// Under a SHARING relation to a project that does not share items, the parent entity is
        /// passed along with the query; otherwise it is null. A system entity under SHARING is
        /// queried by a new EntityBase built from its type and SystemId instead of the entity
        /// itself.
        /// </summary>
        private void RefreshData()
        {
            if (m_lastRequest == null || m_lastRequest.Entities.Length == 0) 
                return;
            m_lvwList.ResetAll();

            EntityBase parentEntity = null;

            if (m_lastRequest.ParentRelation == EntityRelationType.SHARING && !ShareItem)
                parentEntity = m_lastRequest.ParentEntity.Entity;

            EntityBase entity;
            if (m_lastRequest.ParentRelation == EntityRelationType.SHARING && m_lastRequest.Entities[0].IfSystem)
                entity = new EntityBase(m_lastRequest.Entities[0].Entity.EntityType, m_lastRequest.Entities[0].SystemId);
            else
                entity = m_lastRequest.Entities[0].Entity;

            // DateFrom and DateTo keep both ends inside the SQL date limits.
            QueryParam param = new QueryParam(entity, parentEntity, DateFrom, DateTo);
            m_queryWorker.BeginRun(param, true, false, Global.Global.FrmMain);
        }

        /// <summary>
        /// Opens the selected notes. Errors thrown by Run are logged and shown with an error icon;
        /// the list is left as it was.
        /// </summary>
        private void Open()
        {
            IList<NewNoteEventArgs> args = m_lvwList.SelectionArgs;
            try
            {
                OpenWorker worker = new OpenWorker(m_lvwList);
                worker.Run(args, true, true, Global.Global.FrmMain);
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to open items!", ex);
                string caption = LanguageService.GetString("Common.Message.OpenFailed.Caption");
                PELDEBEXMessageBox.Show(this, ex.Message, caption,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Hands the selection and the first requested entity, as the source, to a cut worker. The
        /// cut is completed when Paste later sees CUT and performs a MOVE drop.
        /// </summary>
        private void Cut()
        {
            IList<NewNoteEventArgs> args = m_lvwList.SelectionArgs;
            EntityBase fromEntity = m_lastRequest.Entities[0].Entity;

            CutWorker worker = new CutWorker(m_lvwList, fromEntity);
            try
            {
                worker.Run(args, true, true, Global.Global.FrmMain);
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to cut items!", ex);
                string caption = LanguageService.GetString("Common.Message.CutFailed.Caption");
                PELDEBEXMessageBox.Show(this, ex.Message, caption,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same pattern as Cut, but the worker records a copy, so a later paste performs a plain
        /// drop into DropNote.
        /// </summary>
        private void Copy()
        {
            IList<NewNoteEventArgs> args = m_lvwList.SelectionArgs;

            EntityBase fromEntity = m_lastRequest.Entities[0].Entity;
            CopyWorker worker = new CopyWorker(m_lvwList, fromEntity);
            try
            {
                worker.Run(args, true, true, Global.Global.FrmMain);
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to copy items!", ex);
                string caption = LanguageService.GetString("Common.Message.CopyFailed.Caption");
                PELDEBEXMessageBox.Show(this, ex.Message, caption,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Asks for confirmation only when the selection count reaches the configured
        /// ListItemsConfirmDelete threshold. With a threshold of 2, one note is deleted without
        /// asking, while three notes get the plural message formatted with the count 3. Answering
        /// anything but Yes cancels. The worker receives the whole last request along with the
        /// selection.
        /// </summary>
        private void Remove()
        {
            IList<NewNoteEventArgs> args = m_lvwList.SelectionArgs;

            if (args.Count >= ClientPrompt.Prompt.ListItemsConfirmDelete)
            {
                if (args.Count > 1)
                {
                    if (PELDEBEXMessageBox.Show(this, String.Format(LanguageService.GetString("Message.Note.1"), args.Count), LanguageService.GetString("Message.Note.2"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                        return;
                }
                else
                {
                    if (PELDEBEXMessageBox.Show(this, LanguageService.GetString("Message.Note.3"), LanguageService.GetString("Message.Note.4"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                        return;
                }
            }

            try
            {
                DeleteWorker worker = new DeleteWorker(m_lvwList, m_lastRequest);
                worker.Run(args, true, true, Global.Global.FrmMain);
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to remove items!", ex);
                string caption = LanguageService.GetString("Common.Message.RemoveFailed.Caption");
                PELDEBEXMessageBox.Show(this, ex.Message, caption,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Does nothing while the preview pane is hidden. Otherwise it logs the newly focused
        /// note's file path and previews it.
        /// </summary>
        private void m_lvwList_AsyncFocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
        {
            if (!m_pnlPreview.Visible) return;

            NewNoteEventArgs item = m_lvwList.FocusedArgs;

            if (item == null) m_logger.Debug("FocusedNodeChanged: null");
            else m_logger.DebugFormat("FocusedNodeChanged: '{0}'", item.BinaryFilePath);

            Preview();
        }

        /// <summary>
        /// A note whose file is already on disk, or no focused note at all, is shown or reset at
        /// once, and any download still running is cancelled. Otherwise the current worker is
        /// reused or a new one is created and wired up, and a background download of just that note
        /// is started. The viewer is then loaded from its completion handler.
        /// </summary>
        private void Preview()
        {
            NewNoteEventArgs item = m_lvwList.FocusedArgs;
            m_previewArgs = item;
            // Read once: completion clears the field on the worker thread.
            DownloadWorker worker = m_previewWorker;

            if (item == null || Disk.IsValidFile(item.BinaryFilePath))
            {
                if (worker != null && worker.InProgress) // cancel if have to
                    worker.Cancel();
                _Preview(item);
                return;
            }

            if (worker == null)
            {
                m_previewWorker = worker = new DownloadWorker(m_lvwList);
                worker.WorkerCompleted += new AsyncWorker<IList<NewNoteEventArgs>, IList<NewNoteEventArgs>>.WorkerCompletedDelegate(m_previewWorker_WorkerCompleted);
                worker.WorkerException += new AsyncWorker<IList<NewNoteEventArgs>, IList<NewNoteEventArgs>>.WorkerExceptionDelegate(m_previewWorker_WorkerException);
                worker.WorkerProgress += new AsyncWorker<IList<NewNoteEventArgs>, IList<NewNoteEventArgs>>.WorkerProgressDelegate(m_previewWorker_WorkerProgress);
            }
            try
            {
                worker.BeginRun(new List<NewNoteEventArgs> { item }, true, false);
            }
            catch (Exception ex)
            {
                m_logger.Error(ex);
                String caption = LanguageService.GetString("Common.Dialog.6");//no owner
                PELDEBEXMessageBox.Show(ex.Message, caption);
            }
        }

        void m_previewWorker_WorkerProgress(object sender, long current, long total, string message)
        {
            // Loading progress is shown only for downloads of at least 51200 bytes (50 KiB).
            // Smaller files finish too quickly to be worth it.
            // Read once: focus moving to no node clears it on the UI thread and cancels the download.
            NewNoteEventArgs args = m_previewArgs;
            if (total < 51200L || args == null) return;
            // Addressed to the viewer instance named "NoteListPreview", the id given to the
            // preview module in DownChanged.
            Framework.Actions.PerformAction("Note.Viewer.Modules.ctrlNoteViewer", "NoteListPreview", "Note.Viewer.SupportedKeys.Loading",
                this, new LoadingNoteEventArgs(args.Note.Subject, args.Note.CreatedOn, total, current));
        }

        /// <summary>
        /// Uses Invoke rather than BeginInvoke, so the worker thread waits until the error box on
        /// the UI thread is closed.
        /// </summary>
        void m_previewWorker_WorkerException(object sender, Exception ex)
        {
            if (InvokeRequired)
            {
                if (m_exceptionDlg == null) m_exceptionDlg = new ExceptionDelegate(OnException);
                Invoke(m_exceptionDlg, new object[] { ex.Message });
            }
            else
            {
                OnException(ex.Message);
            }
        }

        /// <summary>
        /// Shows a preview failure with a localized caption and an error icon, owned by this
        /// control.
        /// </summary>
        private void OnException(string message)
        {
            String caption = LanguageService.GetString("Common.Message.PreviewFailed.Caption");
            PELDEBEXMessageBox.Show(this, message, caption,
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Clears the worker reference first, so the next Preview starts a new download. The result
        /// is then posted to the UI thread without waiting.
        /// </summary>
        void m_previewWorker_WorkerCompleted(object sender, bool ifSuccessful, IList<NewNoteEventArgs> ret)
        {
            m_previewWorker = null;

            if (InvokeRequired)
            {
                if (m_completeDlg == null) m_completeDlg = new CompleteDelegate(OnComplete);
                this.BeginInvoke(m_completeDlg, new object[] { ifSuccessful, ret });
            }
            else OnComplete(ifSuccessful, ret);
        }

        /// <summary>
        /// An unsuccessful download leaves the preview unchanged; an empty result resets the
        /// viewer.
        /// </summary>
        private void OnComplete(bool ifSuccessful, IList<NewNoteEventArgs> ret)
        {
            if (!ifSuccessful) return;
            _Preview(ret.Count == 0 ? null : ret[0]);
        }

        /// <summary>
        /// Sends the note to the viewer instance "NoteListPreview" to load, or a Reset when there
        /// is no note. Both the immediate path in Preview and download completion end here.
        /// </summary>
        private void _Preview(NewNoteEventArgs args)
        {
            if (args != null)
            {
                m_logger.DebugFormat("onComplete: loading preview '{0}'...", m_previewArgs.BinaryFilePath);
                Framework.Actions.PerformAction("Note.Viewer.Modules.ctrlNoteViewer", "NoteListPreview", "Note.Viewer.SupportedKeys.Load",
                    this, args);
            }
            else
            {
                m_logger.Debug("onComplete: reset preview...");
                Framework.Actions.PerformAction("Note.Viewer.Modules.ctrlNoteViewer", "NoteListPreview", "Note.Viewer.SupportedKeys.Reset",
                    this, null);
            }
        }

        /// <summary>
        /// Saves the new preview setting on every change. Showing builds the viewer module once,
        /// names it "NoteListPreview" for the Load, Reset and Loading actions, and makes the pane
        /// and splitter visible. Hiding only hides them, and keeps the module. Preview then runs in
        /// both cases for the focused note.
        /// </summary>
        private void m_mnuPreview_DownChanged(object sender, ItemClickEventArgs e)
        {
            if (m_isSwitchingPreview) return;
            m_isSwitchingPreview = true;

            SuspendLayout();

            try
            {
                ItemList.Note.ShowPreview = m_mnuPreview.Down;
                ItemList.instanceOf().SaveConfig();
                if (m_mnuPreview.Down)
                {
                    if (m_modNotePreview == null)
                    {
                        m_modNotePreview = ModuleInfoCollection.InstanceOf()["Note.Viewer.Modules.ctrlNoteViewer"].CreateModule(this, true);
                        m_modNotePreview.InstanceId = "NoteListPreview";
                        System.Windows.Forms.UserControl ctrlNoteReader = (System.Windows.Forms.UserControl)m_modNotePreview;
                        ctrlNoteReader.Dock = DockStyle.Fill;
                        m_pnlPreview.Controls.Add(ctrlNoteReader);
                    }

                    m_splitterControl.Visible = true;
                    m_pnlPreview.Visible = true;
                    // Docking is applied in reverse z-order, so moving the fill-docked list to the
                    // front makes it dock last and take only the space left above the splitter and
                    // pane.
                    m_lvwList.BringToFront();
                }
                else
                {
                    if (m_modNotePreview != null)
                    {
                        m_splitterControl.Visible = false;
                        m_pnlPreview.Visible = false;
                    }
                }
                Preview();
            }
            finally
            {
                ResumeLayout(true);
                m_isSwitchingPreview = false;
            }
        }

        /// <summary>
        /// Registers three drop handlers with the drag-drop facade: copies of NewNoteEventArgs or
        /// NoteDragItem go to DropNote, and MOVE drops of NoteDragItem go to MoveNote. All three
        /// use the same 10 and the labels "note" and "notes".
        /// </summary>
        private void InitDrop()
        {
            PELDEBEX.Client.DragDrop.Facade.addSupportedDrop(this, typeof(NewNoteEventArgs), 10, "note", "notes", DropCallEffect, DropNote);
            PELDEBEX.Client.DragDrop.Facade.addSupportedDrop(this, typeof(NoteDragItem), 10, "note", "notes", DropCallEffect, DropNote);
            PELDEBEX.Client.DragDrop.Facade.addSupportedDrop(this, typeof(NoteDragItem), PELDEBEX.Client.DragDrop.DropType.MOVE, 10, "note", "notes", DropCallEffect, MoveNote);
        }

        /// <summary>
        /// Every registered drop reports Copy as its effect, whatever the data or parameter.
        /// </summary>
        private static DragDropEffects DropCallEffect(object obj, IBaseParam param)
        {
            return DragDropEffects.Copy;
        }

        /// <summary>
        /// Without a parameter the move comes from paste after cut, and the target is the currently
        /// listed entity and its parent. Otherwise the target comes from a CopyItemParam supplied
        /// by a drag-drop or by OnMove. The worker receives this control's module key and the notes
        /// carried by the drag item.
        /// </summary>
        private void MoveNote(object obj, IBaseParam param)
        {
            NoteDragItem o = (NoteDragItem)obj;

            IEntityItem destEntity, parentEntity;
            if (param == null) // cut / paste
            {
                destEntity = m_lastRequest.Entities[0];
                parentEntity = m_lastRequest.ParentEntity;
            }
            else // drag / drop
            {
                destEntity = ((CopyItemParam)param).DestEntity;
                parentEntity = ((CopyItemParam)param).ParentEntity;
            }

            MoveWorker worker = new MoveWorker(m_lvwList);
            worker.Run(new MoveEventArgs<NoteDragItem, NewNoteEventArgs>("Note.ListPanel.Modules.ctrlNoteList", o, o.Notes, destEntity, parentEntity), true, true, Global.Global.FrmMain);
        }

        /// <summary>
        /// Dropping or pasting copied notes asks the note action module to associate them with the
        /// first listed entity and its parent. Nothing happens while no entity is listed.
        /// </summary>
        private void DropNote(object obj, IBaseParam param)
        {
            if (m_lastRequest == null || m_lastRequest.Entities.Length == 0) 
                return;

            NewNoteEventArgs[] items = (NewNoteEventArgs[])obj;
            Actions.PerformAction("Note.Action.Modules.NoteAction", "Note.Action.SupportedKeys.Associate", this, new PELDEBEX.Client.Framework.Note.Action.EventArgs.AssociateEventArgs("Note.ListPanel.Modules.ctrlNoteList",
                items, m_lastRequest.Entities[0].EntityType, m_lastRequest.Entities[0], m_lastRequest.ParentEntity.EntityType, m_lastRequest.ParentEntity));
        }

        /// <summary>
        /// Asks the facade what the clipboard holds: copies and references become a normal drop, a
        /// cut becomes a MOVE drop that ends in MoveNote with a null parameter, and any other value
        /// does nothing.
        /// </summary>
        private void Paste()
        {
            switch (PELDEBEX.Client.DragDrop.Facade.getCopyType(this, null))
            {
                case CopyType.COPY:
                case CopyType.REFERENCE:
                    PELDEBEX.Client.DragDrop.Facade.doDropAction(this, null);
                    break;
                case CopyType.CUT:
                    PELDEBEX.Client.DragDrop.Facade.doDropAction(this, null, PELDEBEX.Client.DragDrop.DropType.MOVE);
                    break;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// One handler for all context and toolbar commands, chosen by clicked item. The wait
        /// cursor is restored in finally, even when an action throws.
        /// </summary>
        void menu_ItemClick(object sender, ItemClickEventArgs e)
        {
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                if (e.Item == m_mnuOpen) Open();
                else if (e.Item == m_mnuRemove) Remove();
                else if (e.Item == m_mnuCopy) Copy();
                else if (e.Item == m_mnuCut) Cut();
                else if (e.Item == m_mnuPaste) Paste();
                else if (e.Item == m_mnuComment) ShowComment();
            }
            finally
            {
                Cursor.Current = oldCursor;
            }
        }

        /// <summary>
        /// Shows comments for the selection through a comment worker. SetButtons enables the menu
        /// item only when exactly one note is selected.
        /// </summary>
        private void ShowComment()
        {
            IList<NewNoteEventArgs> args = m_lvwList.SelectionArgs;
            CommentWorker worker = new CommentWorker(m_lvwList);
            try
            {
                worker.Run(args, true, true, Global.Global.FrmMain);
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to show comment", ex);
                string caption = LanguageService.GetString("Common.Message.ShowCommentFailed.Caption");
                PELDEBEXMessageBox.Show(this, ex.Message, caption,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Paste is enabled only when the facade offers paste text. That text becomes the caption;
        /// otherwise the item shows the localized default Paste caption.
        /// </summary>
        void m_ppuMain_BeforePopup(object sender, EventArgs e)
        {
            string pasteText = PELDEBEX.Client.DragDrop.Facade.getPasteText(this, null);

            m_mnuPaste.Enabled = pasteText != null;
            m_mnuPaste.Caption = pasteText ?? LanguageService.GetString("Common.Button.Paste");
        }

        /// <summary>
        /// The effect is asked from the facade on both enter and every move, so it can change as
        /// the data or position changes.
        /// </summary>
        private void m_lvwList_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            e.Effect = PELDEBEX.Client.DragDrop.Facade.getDropEffect(this, e, null);
        }

        void m_lvwList_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            e.Effect = PELDEBEX.Client.DragDrop.Facade.getDropEffect(this, e, null);
        }

        /// <summary>
        /// The facade picks the registered handler that matches the dropped data.
        /// </summary>
        void m_lvwList_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            PELDEBEX.Client.DragDrop.Facade.doDropAction(this, e, null);
        }

        void m_lvwList_DragLeave(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Comments need exactly one selected note; Open, Copy, Cut and Delete need at least one.
        /// Once the comment feature is off, the Comments item is hidden and this method never shows
        /// it again. Delete visibility follows the permission on every call. BeginUpdate and
        /// EndUpdate batch the changes into one repaint.
        /// </summary>
        private void SetButtons()
        {
            m_barManager.BeginUpdate();
            try
            {
                m_mnuComment.Enabled = (m_lvwList.Selection.Count == 1);
                m_mnuCopy.Enabled = m_mnuOpen.Enabled = m_mnuRemove.Enabled =
                    !(m_lvwList.Selection.Count == 0);
                m_mnuCut.Enabled = m_mnuCopy.Enabled;

                if (!Global.Global.IsEnabled(ClientFeatureType.COMMENT))
                    m_mnuComment.Visibility = BarItemVisibility.Never;

                if (Administration.IsAllowed(Client.Config.Permission.AllowDeleteItems))
                    m_mnuRemove.Visibility = BarItemVisibility.Always;
                else
                    m_mnuRemove.Visibility = BarItemVisibility.Never;
            }
            finally
            {
                m_barManager.EndUpdate();
            }
        }

        // check if date changed
        private void m_timerDate_Tick(object sender, EventArgs e)
        {
            m_timerDate.Enabled = false;

            DateTime now = DateTime.Now;
            try
            {
                if (now.Day != m_curTime.Day)
                {
                    if (ClientEvent.InstanceOf().IfConnected == ConnectionStatus.READY)
                    {
                        m_curTime = now;
                        RefreshData();
                        // The caption is rebuilt from the saved range after the day changes.
                        m_mnuDateBrowser.Caption = ItemList.Note.DateValue.ToString();
                    }
                }
            }
            finally
            {
                m_timerDate.Enabled = true;
            }
        }
        #endregion

        #region TreeList Events
        private void m_lvwList_SelectionChanged(object sender, EventArgs e)
        {
            SetButtons();
        }

        /// <summary>
        /// Enter-style open follows the menu's enabled state, so it does nothing when nothing is
        /// selected.
        /// </summary>
        private void m_lvwList_KeyOpen(object sender, IList<NewNoteEventArgs> objects, KeyEventArgs e)
        {
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                if (m_mnuOpen.Enabled) Open();
            }
            finally
            {
                Cursor.Current = oldCursor;
            }
        }

        /// <summary>
        /// The permission is checked here because the key bypasses the menu, and the Delete item
        /// can be enabled while hidden for lack of permission.
        /// </summary>
        private void m_lvwList_KeyDelete(object sender, IList<NewNoteEventArgs> objects, KeyEventArgs e)
        {
            if (!Administration.IsAllowed(Client.Config.Permission.AllowDeleteItems))
                return;
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                if (m_mnuRemove.Enabled) Remove();
            }
            finally
            {
                Cursor.Current = oldCursor;
            }
        }



        /// <summary>
        /// Only the Note column header is custom-drawn, and only while it is unsorted: the default
        /// header is painted, then the note icon is placed at the caption's top-left. Any other
        /// header falls back to normal drawing. Errors are logged and swallowed so painting can
        /// continue.
        /// </summary>
        private void m_lvwList_CustomDrawColumnHeader(object sender, CustomDrawColumnHeaderEventArgs e)
        {
            try
            {
                if (e.Column == null) return;
                if (e.Column.FieldName != "Note") return;
                if (e.Column.SortOrder != SortOrder.None) return;

                e.Painter.DrawObject(e.ObjectArgs);
                e.Graphics.DrawImageUnscaled(ControlIconList.ImageList.Images[m_indexNoteHeader],
                    e.CaptionRect.Location);
                e.Handled = true;
            }
            catch (Exception ex)
            {
                m_logger.Error(ex);
            }
        }


        #endregion

        #region Private Properties
        /// <summary>
        /// Raises a start earlier than the SQL minimum up to it. For example, an open-ended range
        /// starting at DateTime.MinValue is sent to the query as Constants.SqlMinimumDateTime.
        /// </summary>
        private DateTime DateFrom
        {
            get
            {
                DateTime from = ItemList.Note.DateValue.From;
                if (from < Constants.SqlMinimumDateTime)
                    from = Constants.SqlMinimumDateTime;
                return from;
            }
        }
        /// <summary>
        /// Lowers an end later than the SQL maximum down to it, so open-ended ranges stay valid for
        /// the query.
        /// </summary>
        private DateTime DateTo
        {
            get { 
                DateTime to = ItemList.Note.DateValue.To;
                if (to > Constants.SqlMaximumDateTime)
                    to = Constants.SqlMaximumDateTime;
                return to;
            }
        }
        #endregion
		
        #region Language
        delegate void ChangeUILanguageDlg();
        /// <summary>
        /// The language event may be raised off the UI thread, so the caption update is posted with
        /// BeginInvoke in that case.
        /// </summary>
        void LanguageService_OnLanguageChanged(object sender, string newLanguage)
        {
            if (InvokeRequired) BeginInvoke(new ChangeUILanguageDlg(ChangeUILanguage));
            else ChangeUILanguage();
        }

        /// <summary>
        /// Reapplies the localized menu captions, hints and column captions.
        /// </summary>
        void ChangeUILanguage()
        {
            SetMenuCaption();
            SetMenuHint();
            SetColName();
        }

        #region Caption&Hint
        /// <summary>
        /// Cut, Paste and Preview keep their designer captions, and Paste is also reset before each
        /// popup. On a language change the date button shows this label again, replacing the date
        /// range, until the range or the day changes.
        /// </summary>
        private void SetMenuCaption()
        {
            m_mnuDateBrowser.Caption = LanguageService.GetString("Common.Menu.DateBrowser");
            m_mnuRemove.Caption = LanguageService.GetString("Common.Menu.Delete");
            m_mnuCopy.Caption = LanguageService.GetString("Common.Menu.Copy");
            m_mnuOpen.Caption = LanguageService.GetString("Common.Menu.View");
            m_mnuComment.Caption = LanguageService.GetString("Common.Menu.Comment");
        }

        private void SetMenuHint()
        {
            m_mnuDateBrowser.Hint = LanguageService.GetString("Common.Menu.DateBrowser.Hint");
            m_mnuOpen.Hint = LanguageService.GetString("Common.Menu.View.Hint");
            m_mnuRemove.Hint = LanguageService.GetString("Common.Menu.Delete.Hint");
            m_mnuComment.Hint = LanguageService.GetString("Common.Menu.Comment.Hint");
        }

        /// <summary>
        /// Indexes the columns built from GetDataTable, so it runs after the tree list has loaded
        /// its data.
        /// </summary>
        private void SetColName()
        {
            this.m_lvwList.Columns["Subject"].Caption = LanguageService.GetString("Common.Entity.Subject");
            this.m_lvwList.Columns["CreatedBy"].Caption = LanguageService.GetString("Common.Column.CreatedBy");
            this.m_lvwList.Columns["CheckedOut"].Caption = LanguageService.GetString("Common.Column.CheckedOut");
            this.m_lvwList.Columns["CreatedOn"].Caption = LanguageService.GetString("Common.Column.CreatedOn");
            this.m_lvwList.Columns["ModifiedOn"].Caption = LanguageService.GetString("Common.Column.ModifiedOn");
        }
        #endregion
        #endregion

        /// <summary>
        /// Removes the note, item-updated and ItemSync subscriptions from the default module. The
        /// date browser events are not removed here.
        /// </summary>
        protected override void DisposeModule()
        {
            // remove supported events
            ModuleInfoCollection.DefaultModule.RemoveSupportedEvent("Note.Action.EventKeys.NewNote", OnNewNoteItem);
            ModuleInfoCollection.DefaultModule.RemoveSupportedEvent("Note.Action.EventKeys.UpdateNote", OnUpdateNoteItem);
            ModuleInfoCollection.DefaultModule.RemoveSupportedEvent("Default.EventKeys.ItemUpdated", OnItemUpdated);
            ModuleInfoCollection.DefaultModule.RemoveSupportedEvent("Synchronization.EventKeys.ItemSync", OnItemSync);
        }

        /// <summary>
        /// Move action from another module: the entity and parent are wrapped in a CopyItemParam,
        /// so MoveNote takes its drag-drop branch.
        /// </summary>
        private EventArgs OnMove(string key, object sender, EventArgs e)
        {
            NoteDragItem item = ((MoveEventArgs)e).Data as NoteDragItem;
            CopyItemParam param = new CopyItemParam(((MoveEventArgs)e).Entity, ((MoveEventArgs)e).Parent);
            MoveNote(item, param);
            return null;
        }

        public void AfterInit()
        {
            //Nothing
        }
    }
}
