/*
 * Builds a client server object from a data file, signs in, and opens a window that lists the
 * entities having a parent, with the note list module filling the rest of the window. Main keeps a
 * fixed order: it sets the language and creates ItemList first, then signs in, then sets
 * ServerProvider.Server and marks the connection ready, and only then builds frmMain, because the
 * form's constructor already reads entities through ServerProvider.Server. Choosing an entity in
 * the list sends the note list module a Load action that carries that entity and its parent.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Access.Event;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Client.Language;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Client
{
    static class Program
    {
        /// <summary>
        /// Arguments: the server's data file (data.xml beside the program if none), the user to sign
        /// in as (the first user if none).
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            LanguageService.SetLanguage(CultureInfo.CurrentUICulture.Name);
            ItemList.instanceOf();
            ClientImpl server = new ClientImpl(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.xml"));
            Global.Global.LoginUserId = server.Login(args.Length > 1 ? args[1] : null);
            ServerProvider.Server = server;
            ClientEvent.InstanceOf().IfConnected = ConnectionStatus.READY;
            Global.Global.FrmMain = new frmMain();
            Application.Run(Global.Global.FrmMain);
        }
    }

    /// <summary>
    /// The entities on the left, the note list of the chosen one on the right.
    /// </summary>
    public class frmMain : Form
    {
        private readonly ListBox m_lstEntities = new ListBox();
        private readonly Panel m_pnlModule = new Panel();
        private readonly IModule m_modNoteList;

        public frmMain()
        {
            Text = "PELDEBEX";
            Size = new Size(1100, 650);
            m_lstEntities.Dock = DockStyle.Left;
            m_lstEntities.Width = 240;
            m_lstEntities.FormattingEnabled = true;
            m_lstEntities.Format += (sender, e) =>
            {
                MultiEntityArgs args = (MultiEntityArgs)e.ListItem;
                e.Value = args.ParentEntity.Name + " / " + args.Entities[0].Name;
            };
            // Only entities with a parent are listed, and each becomes a MultiEntityArgs holding
            // that one entity and its parent, which is why the Format handler can read Entities[0]
            // and ParentEntity without checks.
            foreach (EntityInfo info in ServerProvider.Server.ListEntities())
                if (info.Parent != null)
                    m_lstEntities.Items.Add(new MultiEntityArgs(new[] { CommonDB.GetEntityItem(new EntityBase(info.EntityType, info.Id)) },
                        CommonDB.GetEntityItem(info.Parent), info.Relation));
            m_lstEntities.SelectedIndexChanged += m_lstEntities_Choose;
            // Click is hooked too because clicking the item that is already selected raises no
            // SelectedIndexChanged, so without it that item could not be loaded again.
            m_lstEntities.Click += m_lstEntities_Choose;
            m_pnlModule.Dock = DockStyle.Fill;
            // The panel is added before the list because WinForms docks the control added last
            // first: the list takes the left 240 pixels and the Fill panel gets what remains.
            Controls.Add(m_pnlModule);
            Controls.Add(m_lstEntities);

            m_modNoteList = ModuleInfoCollection.InstanceOf()["Note.ListPanel.Modules.ctrlNoteList"].CreateModule(this);
            m_modNoteList.ShowUI(false, m_pnlModule);
        }

        private void m_lstEntities_Choose(object sender, EventArgs e)
        {
            if (m_lstEntities.SelectedItem != null)
                m_modNoteList.PerformAction("Note.ListPanel.SupportedKeys.Load", this, (MultiEntityArgs)m_lstEntities.SelectedItem);
        }
    }
}
