using System.Drawing;
using System.Runtime.InteropServices;

namespace RalraRex.Controls.SkinV2
{
    [ComVisible(false)]
    public static class ButtonStyleFactory
    {
        public enum ButtonStyles
        {
            /// <summary>
            /// The only style there is.
            /// </summary>
            Blue
        }

        /// <summary>
        /// A new style object every call, so a caller may change its copy.
        /// </summary>
        public static ButtonStyle getButtonStyle(ButtonStyles style)
        {
            switch (style)
            {
                case ButtonStyles.Blue:
                // default shares the Blue case, so any other value, even one cast from an
                // undefined number, still gets a full style.
                default:
                    // The two shadow colours are white with alpha 120 and 160 of 255, so they are
                    // partly see-through.
                    return new ButtonStyle
                    {
                        TOP_GRADIENT = Color.FromArgb(250, 253, 255),
                        BOTTOM_GRADIENT = Color.FromArgb(207, 231, 245),
                        BORDER = Color.FromArgb(128, 174, 204),
                        DROP_SHADOW = Color.FromArgb(120, 255, 255, 255),
                        TEXT_DROP_SHADOW = Color.FromArgb(160, 255, 255, 255),
                        HOVER_TEXT = Color.FromArgb(0, 92, 153)
                    };
            }
        }
    }
}
