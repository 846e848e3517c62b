/*
 * Shows a small modal dialog with one text box for a licence key. OK and Cancel set DialogResult,
 * so shown with ShowDialog it closes on either button, and Enter and Escape act as those two
 * buttons. The key is read through LicenseKey after the dialog returns; it is the box's text as
 * typed, with no trimming or checking.
 */
using System.Windows.Forms;
using TormeRa.Localization;

namespace TormeRa
{
    /// <summary>
    /// Asks for the licence key that the main window then activates.
    /// </summary>
    public class LicenseKeyForm : Form
    {
        private readonly TextBox _licenseKey = new TextBox { Width = 300 };

        public string LicenseKey => _licenseKey.Text;

        public LicenseKeyForm()
        {
            Text = LocalizationManager.GetString("LicenseKeyTitle");
            Size = new System.Drawing.Size(360, 150);
            StartPosition = FormStartPosition.CenterParent;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
            panel.Controls.AddRange(new Control[] { new Label { AutoSize = true, Text = LocalizationManager.GetString("LicenseKeyPrompt") }, _licenseKey, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(panel);
        }
    }
}
