using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RalraRex.Controls
{
    /// <summary>
    /// Lists the user folders found redirected to network shares (folder name to share) and asks
    /// whether to add those shares: Yes or No.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FoundRedirectedFolderDialog : Form
    {
        /// <summary>
        /// Keys are folder names and values are their share paths; an empty dictionary still shows
        /// the question.
        /// </summary>
        public FoundRedirectedFolderDialog(Dictionary<string, string> redirectedFolders)
        {
            Text = "Redirected Folders Found";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 220);
            string text = "These folders are kept on a network share:\r\n\r\n";
            foreach (KeyValuePair<string, string> folder in redirectedFolders)
            {
                // One line per folder, written as "name: share", in the dictionary's enumeration
                // order.
                text += folder.Key + ": " + folder.Value + "\r\n";
            }
            text += "\r\nAdd these network paths so they can be backed up?";
            Controls.Add(new Label { Text = text, Location = new Point(10, 10), Size = new Size(400, 160) });
            Button yes = new Button { Text = "Yes", DialogResult = DialogResult.Yes, Location = new Point(250, 185), Size = new Size(75, 25) };
            Button no = new Button { Text = "No", DialogResult = DialogResult.No, Location = new Point(335, 185), Size = new Size(75, 25) };
            Controls.Add(yes);
            Controls.Add(no);
            // Enter answers Yes, and Esc or closing the dialog answers No.
            AcceptButton = yes;
            CancelButton = no;
        }
    }
}
