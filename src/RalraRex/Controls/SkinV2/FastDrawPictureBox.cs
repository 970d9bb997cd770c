using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace RalraRex.Controls.SkinV2
{
    /// <summary>
    /// Base of the skin controls: a double-buffered user control with a transparent back colour,
    /// so each control paints over its parent's background.
    /// </summary>
    [ComVisible(false)]
    public class FastDrawPictureBox : UserControl
    {
        public FastDrawPictureBox()
        {
            this.SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer |
                          ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
            this.BackColor = Color.Transparent;
        }
    }
}
