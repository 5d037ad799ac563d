/*
 * Builds two small fixed dialogs with localized text. frmProgress shows a percentage that
 * SetProgress may be given from any thread and, when cancelling is allowed, raises CancelClicked
 * once. frmComment is used through Ask, which shows it modally with the current comment and
 * returns null when the user does not confirm.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELDEBEX.Client.Language;

namespace PELDEBEX.Library.FormLibrary.Dialog
{
    /// <summary>
    /// Shows a worker's progress; Cancel, where allowed, raises CancelClicked.
    /// </summary>
    public class frmProgress : Form
    {
        private readonly Label m_lblMessage = new Label();
        private readonly ProgressBar m_prgProgress = new ProgressBar();
        private readonly Button m_btnCancel = new Button();

        public frmProgress(bool ifCanCancel)
        {
            Text = LanguageService.GetString("Common.Dialog.Progress");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // The title bar has no close button, so the Cancel button is the user's way to stop.
            ControlBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 100);
            m_lblMessage.SetBounds(12, 10, 336, 20);
            m_prgProgress.SetBounds(12, 34, 336, 20);
            m_btnCancel.SetBounds(273, 64, 75, 25);
            m_btnCancel.Text = LanguageService.GetString("Common.Button.Cancel");
            m_btnCancel.Visible = ifCanCancel;
            m_btnCancel.Click += delegate
            {
                // Disabled first so a second click cannot raise CancelClicked again.
                m_btnCancel.Enabled = false;
                if (CancelClicked != null) CancelClicked(this, EventArgs.Empty);
            };
            Controls.AddRange(new Control[] { m_lblMessage, m_prgProgress, m_btnCancel });
        }

        public event EventHandler CancelClicked;

        public void SetProgress(long current, long total, string message)
        {
            if (InvokeRequired)
            {
                // From another thread the call is queued to the form's thread and returns at once.
                BeginInvoke(new MethodInvoker(() => SetProgress(current, total, message)));
                return;
            }
            m_lblMessage.Text = message;
            // For example, 50 of 200 gives 25; a total of 0 or less shows 0, and a current above
            // the total is held at 100.
            m_prgProgress.Value = total <= 0 ? 0 : (int)Math.Min(100, current * 100 / total);
        }
    }

    /// <summary>
    /// Asks for a comment, showing the current one.
    /// </summary>
    public class frmComment : Form
    {
        private readonly TextBox m_txtComment = new TextBox();

        public frmComment()
        {
            // The ampersand marks a menu shortcut key and would otherwise show in the title.
            Text = LanguageService.GetString("Common.Menu.Comment").Replace("&", "");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 170);
            m_txtComment.Multiline = true;
            m_txtComment.SetBounds(12, 12, 336, 110);
            Button btnOk = new Button { Text = LanguageService.GetString("Common.Button.OK"), DialogResult = DialogResult.OK };
            Button btnCancel = new Button { Text = LanguageService.GetString("Common.Button.Cancel"), DialogResult = DialogResult.Cancel };
            btnOk.SetBounds(192, 134, 75, 25);
            btnCancel.SetBounds(273, 134, 75, 25);
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { m_txtComment, btnOk, btnCancel });
        }

        /// <summary>
        /// The comment entered, or null when the user cancels.
        /// </summary>
        public static string Ask(IWin32Window owner, string comment)
        {
            using (frmComment dialog = new frmComment())
            {
                dialog.m_txtComment.Text = comment;
                // Text confirmed with OK may be empty; Escape or closing the window gives null.
                // The using block disposes the dialog after the text is read.
                return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.m_txtComment.Text : null;
            }
        }
    }
}
