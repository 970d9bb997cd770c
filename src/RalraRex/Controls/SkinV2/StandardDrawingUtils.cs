/*
 * Paints a form background as a top-to-bottom gradient fill followed by a one-pixel border, with
 * colors from a StandardBackgroundColorConfig. When no configuration is given, a shared default is
 * used. It also declares gdi32 entry points and the raster-operation codes used with BitBlt.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace RalraRex.Controls.SkinV2
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class StandardDrawingUtils
    {
        /// <summary>
        /// BitBlt is public and takes its dwRop argument as the enum below; the other imports are
        /// private.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool BitBlt(IntPtr hObject, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hObjSource, int nXSrc, int nYSrc, TernaryRasterOperations dwRop);
        [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern IntPtr CreateCompatibleDC(IntPtr hdc);
        [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern bool DeleteDC(IntPtr hdc);
        [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);
        [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Raster-operation codes passed as BitBlt's dwRop.
        /// </summary>
        public enum TernaryRasterOperations : uint
        {
            SRCCOPY = 0x00CC0020,
            SRCPAINT = 0x00EE0086,
            SRCAND = 0x008800C6,
            SRCINVERT = 0x00660046,
            SRCERASE = 0x00440328,
            NOTSRCCOPY = 0x00330008,
            NOTSRCERASE = 0x001100A6,
            MERGECOPY = 0x00C000CA,
            MERGEPAINT = 0x00BB0226,
            PATCOPY = 0x00F00021,
            PATPAINT = 0x00FB0A09,
            PATINVERT = 0x005A0049,
            DSTINVERT = 0x00550009,
            BLACKNESS = 0x00000042,
            WHITENESS = 0x00FF0062,
            CAPTUREBLT = 0x40000000
        }


        /// <summary>
        /// Uses the shared default configuration, whose start and finish colors are equal, so the
        /// fill comes out flat.
        /// </summary>
        public static void DrawStandardFormBackground(Graphics g, Rectangle clientRectangle)
        {
            StandardDrawingUtils.DrawStandardFormBackground(g, clientRectangle, _defaultColorConf);
        }

        /// <summary>
        /// A single static instance; changing its properties affects every later call to the
        /// overload without a configuration.
        /// </summary>
        private static StandardBackgroundColorConfig _defaultColorConf = new StandardBackgroundColorConfig();
        /// <summary>
        /// The brush runs from (0,0) to (0,Height), so color changes only vertically. Any exception
        /// is swallowed, which can leave the background partly drawn.
        /// </summary>
        public static void DrawStandardFormBackground(Graphics g, Rectangle clientRectangle, StandardBackgroundColorConfig colorConfig)
        {
            try
            {
                // Create a linear gradient
                using (
                    LinearGradientBrush brush = new LinearGradientBrush(new Point(0, 0),
                    new Point(0, clientRectangle.Height), colorConfig.GradientStart,
                    colorConfig.GradientFinish))
                {
                    // Fill the client rectangle
                    g.FillRectangle(brush, clientRectangle);
                }

                // Draw border
                using (Brush bb = new SolidBrush(colorConfig.Border))
                {
                    using (Pen p = new Pen(bb))
                    {
                        // One is taken off the width and height because DrawRectangle draws one
                        // pixel past the given size; a 200x100 client area gets an outline from
                        // (0,0) to (199,99).
                        g.DrawRectangle(p, 0, 0, clientRectangle.Width - 1, clientRectangle.Height - 1);
                    }
                }

            }
            catch (Exception) { }
        }

    }
}
