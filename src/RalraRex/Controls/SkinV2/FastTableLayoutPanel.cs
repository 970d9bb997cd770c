using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace RalraRex.Controls.SkinV2
{
    [ComVisible(false)]
    public class FastTableLayoutPanel : TableLayoutPanel
    {
        public FastTableLayoutPanel()
            : base()
        {
            // Painting goes through an off-screen buffer to reduce flicker.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public FastTableLayoutPanel(System.ComponentModel.IContainer container)
            : this()
        {
            // The container disposes this control along with itself.
            container.Add(this);
        }
    }
}
