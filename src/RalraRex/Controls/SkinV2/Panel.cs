/*
 * A panel whose background is a cached bitmap of four nested rounded-rectangle borders, drawn
 * unscaled over the base background. createImageCache owns the bitmap: it disposes the old one on
 * every rebuild and leaves the field null while the panel has no area. OnSizeChanged rebuilds on
 * each resize, OnPaintBackground rebuilds lazily if the cache is null, and both Dispose paths
 * release it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Extended;

namespace RalraRex.Controls.SkinV2
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Panel : FastDrawPictureBox
    {
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Null before the first build and whenever the panel has zero width or height.
        /// </summary>
        private Bitmap bgImageCache = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing && (bgImageCache != null))
            {
                bgImageCache.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        private Color _panelColor = Color.FromArgb(230, 244, 251);
        public Color panelColor
        {
            get { return _panelColor; }
            set { _panelColor = value; }
        }


        public Panel()
        {
            InitializeComponent();
            SetStyle( ControlStyles.UserPaint |
                      ControlStyles.AllPaintingInWmPaint |
                      ControlStyles.DoubleBuffer, true);
        }

        private void createImageCache()
        {
            if (bgImageCache != null)
            {
                bgImageCache.Dispose();
                bgImageCache = null;
            }
            // The old bitmap is disposed before it is replaced, so resizing does not keep earlier
            // bitmaps alive. A width or height of zero would make new Bitmap throw, so no cache is
            // built until the panel has an area.
            if (Width <= 0 || Height <= 0)
            {
                return;
            }
            bgImageCache = new Bitmap(Width, Height);
            Color borderColor = Color.FromArgb(180, 180, 191, 197);
            using (Graphics graphics = Graphics.FromImage(bgImageCache))
            {
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                using (ExtendedGraphics egraphics = new ExtendedGraphics(graphics))
                {
                    using (Pen p = new Pen(borderColor))
                    {
                        // Each ring is inset one pixel per side and is fainter than the last. i=0:
                        // alpha 180, rect (0,0,W-1,H-1), radius 6. i=1: alpha 90, (1,1,W-3,H-3),
                        // radius 5. i=2: alpha 45, radius 4. i=3: alpha 22, rect (3,3,W-7,H-7),
                        // radius 3.
                        for (int i = 0; i < 4; i++)
                        {
                            int m = (i << 1) + 1;
                            if (i > 0)
                                p.Color = Color.FromArgb(p.Color.A >> 1, 180, 191, 197);
                            egraphics.DrawRoundRectangle(p, i, i, ClientSize.Width - m, ClientSize.Height - m, 6 - i);
                        }
                    }
                }
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            createImageCache();
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// If the panel still has no area, the cache stays null, DrawImageUnscaled throws, and the
        /// catch leaves just the base background.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            try
            {
                if (bgImageCache == null)
                    createImageCache();
                base.OnPaintBackground(e);

                e.Graphics.DrawImageUnscaled(bgImageCache, 0, 0);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Hides Component.Dispose, so it runs only through a Panel-typed reference. A null cache
        /// throws inside the try and is ignored before base.Dispose runs.
        /// </summary>
        public new void Dispose()
        {
            try
            {
                bgImageCache.Dispose();
            }
            catch (Exception)
            { 
            }
            base.Dispose();
        }
    }
}
