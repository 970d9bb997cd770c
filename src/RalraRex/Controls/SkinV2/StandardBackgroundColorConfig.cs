using System.Drawing;

namespace RalraRex.Controls.SkinV2
{
    /// <summary>
    /// Colours for DrawStandardFormBackground: the gradient ends and the 1-pixel border.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class StandardBackgroundColorConfig
    {
        #region Properties

        /// <summary>
        /// Gets or sets the start of the gradient color
        /// </summary>
        public Color GradientStart
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the end point of the gradient color
        /// </summary>
        public Color GradientFinish
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the color to use for the boarder
        /// </summary>
        public Color Border
        {
            get;
            set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Constructor that sets up the default object
        /// </summary>
        public StandardBackgroundColorConfig()
        {
            // Start and finish are equal, so the default background is a flat fill. Only the
            // border differs.
            this.GradientStart = Color.FromArgb(216, 242, 255);
            this.GradientFinish = Color.FromArgb(216, 242, 255);
            this.Border = Color.FromArgb(128, 174, 204);
        }

        /// <summary>
        /// Constructor that set up the object with pre defined color values
        /// </summary>
        /// <param name="gradientStart">Start for the gradient color</param>
        /// <param name="gradientFinish">End point for the gradient color</param>
        /// <param name="border">Border color</param>
        public StandardBackgroundColorConfig(Color gradientStart, Color gradientFinish, Color border)
        {
            this.GradientFinish = gradientFinish;
            this.GradientStart = gradientStart;
            this.Border = border;
        }

        #endregion

    }
}
