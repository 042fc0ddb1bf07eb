using System.Drawing;
using System.Windows.Forms;

namespace UpgraderPlus
{
    /// <summary>
    /// Dialog for the terminal's address: shows the current one, puts the default back on request,
    /// and GetValue returns the address as entered.
    /// </summary>
    public class UpdateIPForm : Form
    {
        private readonly TextBox txtIPAddress = new TextBox();

        /// <summary>
        /// The current address fills the box at first. defaultIP is used only when Default is
        /// pressed.
        /// </summary>
        public UpdateIPForm(string currentIP, string defaultIP)
        {
            Text = "Configure Modem Interface";
            txtIPAddress.Text = currentIP;
            txtIPAddress.SetBounds(130, 15, 130, 20);

            var btnDefault = new Button { Text = "Default", Location = new Point(270, 13) };
            btnDefault.Click += (sender, e) => txtIPAddress.Text = defaultIP;
            var btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(130, 50) };
            var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(220, 50) };

            Controls.AddRange(new Control[] {
                new Label { Text = "Terminal IP address:", AutoSize = true, Location = new Point(12, 18) },
                txtIPAddress, btnDefault, btnOK, btnCancel });
            // Enter presses OK and Esc presses Cancel. When shown modally, the buttons'
            // DialogResult closes the dialog.
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(360, 90);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// The text is returned as typed, with no check. An empty string or a host name passes
        /// through as it is.
        /// </summary>
        public string GetValue()
        {
            return txtIPAddress.Text;
        }
    }
}
