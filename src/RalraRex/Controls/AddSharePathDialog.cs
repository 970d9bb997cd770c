using System;
using System.Drawing;
using System.Windows.Forms;
using CyteRix.Models;

namespace RalraRex.Controls
{
    /// <summary>
    /// Asks for a network share path and its logon; on OK the entries are read through
    /// NetworkShareCredential.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class AddSharePathDialog : Form
    {
        private TextBox sharePathBox, usernameBox, domainBox, passwordBox;

        public NetworkShareCredential NetworkShareCredential
        {
            // Builds a new credential on every read. Only the share path is trimmed; username,
            // domain and password are taken exactly as typed.
            get { return new NetworkShareCredential(sharePathBox.Text.Trim(), usernameBox.Text, domainBox.Text, passwordBox.Text); }
        }

        public AddSharePathDialog(string sharePath, string username, string domain)
        {
            Text = "Add Network Path";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(405, 170);
            sharePathBox = addRow("Share path (\\\\server\\share):", sharePath, 0);
            usernameBox = addRow("Username:", username, 1);
            domainBox = addRow("Domain:", domain, 2);
            // The password is never prefilled and must be typed each time.
            passwordBox = addRow("Password:", "", 3);
            passwordBox.UseSystemPasswordChar = true;
            // Enter and Esc press OK and Cancel, and each button's DialogResult closes the dialog
            // with that result.
            AcceptButton = addButton("OK", DialogResult.OK, 235);
            CancelButton = addButton("Cancel", DialogResult.Cancel, 320);
        }

        /// <summary>
        /// Rows are 30 pixels apart, and each label sits 3 pixels lower than its box so the text
        /// lines up. A null value shows as an empty box.
        /// </summary>
        private TextBox addRow(string label, string value, int row)
        {
            Controls.Add(new Label { Text = label, Location = new Point(10, 13 + row * 30), Size = new Size(195, 20) });
            TextBox box = new TextBox { Text = value ?? "", Location = new Point(210, 10 + row * 30), Size = new Size(185, 20) };
            Controls.Add(box);
            return box;
        }

        private Button addButton(string text, DialogResult result, int left)
        {
            Button button = new Button { Text = text, DialogResult = result, Location = new Point(left, 135), Size = new Size(75, 25) };
            Controls.Add(button);
            return button;
        }
    }
}
