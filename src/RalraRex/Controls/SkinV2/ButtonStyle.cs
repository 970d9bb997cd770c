using System.Drawing;
using System.Runtime.InteropServices;

namespace RalraRex.Controls.SkinV2
{
    /// <summary>
    /// The colours a skin Button paints with.
    /// </summary>
    [ComVisible(false)]
    public class ButtonStyle
    {
        /// <summary>
        /// TOP_GRADIENT and BOTTOM_GRADIENT are the two ends of the button's fill gradient.
        /// </summary>
        public Color TOP_GRADIENT { get; set; }
        public Color BOTTOM_GRADIENT { get; set; }
        public Color BORDER { get; set; }
        /// <summary>
        /// The shadow colours carry an alpha, so they blend with what lies below.
        /// </summary>
        public Color DROP_SHADOW { get; set; }
        public Color TEXT_DROP_SHADOW { get; set; }
        public Color HOVER_TEXT { get; set; }
    }
}
