/*
 * Lists one DateBrowserValue per DateRange value and reports the user's pick to other modules as
 * DateChanged followed by Close. The m_isLoading flag marks selections the code makes itself, when
 * restoring the saved range on Load or rebuilding the list after a language change, so that those
 * never raise the events. The static language event is unhooked in DisposeModule.
 */
using System;
using System.Windows.Forms;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.Base;
using PELDEBEX.Client.Framework.DateBrowser.EventArgs;
using PELDEBEX.Client.Language;

namespace PELDEBEX.Client.DateBrowser
{
    /// <summary>
    /// A list of date ranges; picking one raises DateChanged, then Close.
    /// </summary>
    [Module("DateBrowser.Modules.ctrlDateBrowser")]
    public class ctrlDateBrowser : BaseUserControl
    {
        private readonly ListBox m_lstRanges = new ListBox();
        private bool m_isLoading;

        public ctrlDateBrowser()
        {
            m_lstRanges.Dock = DockStyle.Fill;
            m_lstRanges.BorderStyle = BorderStyle.None;
            FillRanges();
            // Hooked after the first fill, so building the initial list raises nothing.
            m_lstRanges.SelectedIndexChanged += m_lstRanges_SelectedIndexChanged;
            Controls.Add(m_lstRanges);
            LanguageService.OnLanguageChanged += LanguageService_OnLanguageChanged;
            RegisterHandlers();
        }

        public override void RegisterHandlers()
        {
            AddSupportedAction("DateBrowser.SupportedKeys.Load", OnLoad);
        }

        /// <summary>
        /// Selects the saved range.
        /// </summary>
        private EventArgs OnLoad(string key, object sender, EventArgs e)
        {
            m_isLoading = true;
            try
            {
                // The enum value is used as a list index, which matches FillRanges only while
                // DateRange's values run 0, 1, 2 and so on, the order in which Enum.GetValues
                // lists them.
                m_lstRanges.SelectedIndex = (int)ItemList.Note.DateValue.Range;
            }
            finally
            {
                // Cleared in finally so a failed selection cannot leave the events switched off.
                m_isLoading = false;
            }
            return null;
        }

        private void m_lstRanges_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index -1 comes from a cleared selection, for example during Items.Clear, and has no
            // value to report.
            if (m_isLoading || m_lstRanges.SelectedIndex < 0) return;
            RaiseSupportedEvent("DateBrowser.EventKeys.DateChanged", this, new DateChangedEventArgs((DateBrowserValue)m_lstRanges.SelectedItem));
            RaiseSupportedEvent("DateBrowser.EventKeys.Close", this, EventArgs.Empty);
        }

        private void FillRanges()
        {
            m_lstRanges.Items.Clear();
            foreach (DateRange range in Enum.GetValues(typeof(DateRange)))
                m_lstRanges.Items.Add(new DateBrowserValue { Range = range });
        }

        private void LanguageService_OnLanguageChanged(object sender, string newLanguage)
        {
            int selected = m_lstRanges.SelectedIndex;
            m_isLoading = true;
            try
            {
                FillRanges();
                // Restores the old position; a previous -1 leaves nothing selected.
                m_lstRanges.SelectedIndex = selected;
            }
            finally
            {
                m_isLoading = false;
            }
        }

        protected override void DisposeModule()
        {
            // LanguageService is static and would otherwise keep this control alive and keep
            // calling it after disposal.
            LanguageService.OnLanguageChanged -= LanguageService_OnLanguageChanged;
        }
    }
}
