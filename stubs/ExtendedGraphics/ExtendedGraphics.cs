// A stand-in for the outside "ExtendedGraphics" snippet (rounded rectangles on a Graphics), which no
// package serves. Only the members the skin controls call, drawing with a GraphicsPath.
using System;
using System.Drawing.Drawing2D;

namespace System.Drawing.Extended
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ExtendedGraphics : IDisposable
    {
        private Graphics _graphics;

        public ExtendedGraphics(Graphics graphics)
        {
            _graphics = graphics;
        }

        public void FillRoundRectangle(Brush brush, float x, float y, float width, float height, float radius)
        {
            using (GraphicsPath path = GetRoundedRect(x, y, width, height, radius))
            {
                _graphics.FillPath(brush, path);
            }
        }

        public void DrawRoundRectangle(Pen pen, float x, float y, float width, float height, float radius)
        {
            using (GraphicsPath path = GetRoundedRect(x, y, width, height, radius))
            {
                _graphics.DrawPath(pen, path);
            }
        }

        /// <summary>
        /// The outline of the rectangle with quarter-circle corners; the radius is capped at half
        /// the shorter side, and a radius of 0 gives a plain rectangle.
        /// </summary>
        public static GraphicsPath GetRoundedRect(float x, float y, float width, float height, float radius)
        {
            GraphicsPath path = new GraphicsPath();
            radius = Math.Min(radius, Math.Min(width, height) / 2);
            if (radius <= 0)
            {
                path.AddRectangle(new RectangleF(x, y, width, height));
                return path;
            }
            float d = radius * 2;
            path.AddArc(x, y, d, d, 180, 90);
            path.AddArc(x + width - d, y, d, d, 270, 90);
            path.AddArc(x + width - d, y + height - d, d, d, 0, 90);
            path.AddArc(x, y + height - d, d, d, 90, 90);
            path.CloseFigure();
            return path;
        }

        public void Dispose()
        {
            // The Graphics belongs to the caller and is not disposed here.
            _graphics = null;
        }
    }
}
