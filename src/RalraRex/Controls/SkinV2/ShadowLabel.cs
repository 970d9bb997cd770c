/*
 * A label-style control that paints its own text: first an optional translucent white copy shifted
 * one pixel down as a shadow, then the main text with a vertical gradient brush. Property setters
 * store their value in a backing field, then either just invalidate or call updateSize, which
 * resizes the control to the measured text when autoSize is on and then invalidates. OnPaint reads
 * those fields and the shared StringFormat, whose alignments the textAlignment setter rewrites.
 * The text setter can be called from any thread, because it re-posts itself to the control's
 * thread.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace RalraRex.Controls.SkinV2
{
    [System.Drawing.ToolboxBitmap(typeof(Label))]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ShadowLabel : FastDrawPictureBox
    {
        /// <summary>
        /// White at alpha 160 of 255, so the shadow copy is partly see-through over whatever lies
        /// behind it.
        /// </summary>
        private Color SHADOW_COLOR = Color.FromArgb(160, 255, 255, 255);
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Disposes only the container created in InitializeComponent, then hands off to the base
        /// control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;        
        }

        private String _text = "Label";
        public String text
        {
            get 
            {
                return _text;
            }
            // Setting an equal string returns early, so no resize or repaint happens. Off the UI
            // thread, the same assignment is queued with BeginInvoke and the caller returns
            // without waiting. The queued delegate re-enters this setter on the UI thread, where
            // InvokeRequired is false, so it falls through to the assignment.
            set
            {
                if (_text == value)
                    return;
               
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new MethodInvoker(delegate
                    {
                        text = value;
                    }));
                    return;
                }

                _text = value;

                updateSize();
            }
        }

        /// <summary>
        /// Used by both DrawString calls in OnPaint, so shadow and main text always share one
        /// alignment.
        /// </summary>
        private StringFormat _stringFormat;
        private bool _antiAlias;
        public bool antiAlias
        {
            get
            {
                return _antiAlias;
            }
            // Changes only how glyphs are drawn, not their measured size, so a repaint is enough
            // and no resize is done.
            set
            {
                _antiAlias = value;
                this.Invalidate();
            }
        }

        private bool _drawShadow = true;
        public bool drawShadow
        {
            get
            {
                return _drawShadow;
            }
            set
            {
                _drawShadow = value;
                this.Invalidate();
            }
        }

        private bool _useGradient = false;
        public bool useGradient
        {
            get
            {
                return _useGradient;
            }
            set
            {
                _useGradient = value;
                updateSize();
            }
        }

        /// <summary>
        /// Becomes the top colour of the gradient when useGradient is on; the bottom colour is
        /// always ForeColor.
        /// </summary>
        private Color _gradientColor = Color.FromKnownColor(KnownColor.ControlText);
        public Color gradientColor
        {
            get
            {
                return _gradientColor;
            }
            set
            {
                _gradientColor = value;
                updateSize();
            }
        }

        private Boolean _autoSize = true;
        public Boolean autoSize
        {
            get
            {
                return _autoSize;
            }
            set
            {
                _autoSize = value;
                updateSize();
            }
        }

        private ContentAlignment _textAlignment = ContentAlignment.MiddleLeft;
        public ContentAlignment textAlignment
        {
            get
            {
                return _textAlignment;
            }
            set
            {
                _textAlignment = value;
                // The vertical word of the value sets LineAlignment and the horizontal word sets
                // Alignment: Top, Left → Near; Middle, Center → Center; Bottom, Right → Far. For
                // example, BottomRight gives Far and Far.
                switch (_textAlignment)
                {
                    case ContentAlignment.BottomCenter:
                        _stringFormat.LineAlignment = StringAlignment.Far;
                        _stringFormat.Alignment = StringAlignment.Center;
                        break;
                    case ContentAlignment.BottomLeft:
                        _stringFormat.LineAlignment = StringAlignment.Far;
                        _stringFormat.Alignment = StringAlignment.Near;
                        break;
                    case ContentAlignment.BottomRight:
                        _stringFormat.LineAlignment = StringAlignment.Far;
                        _stringFormat.Alignment = StringAlignment.Far;
                        break;
                    case ContentAlignment.MiddleCenter:
                        _stringFormat.LineAlignment = StringAlignment.Center;
                        _stringFormat.Alignment = StringAlignment.Center;
                        break;
                    case ContentAlignment.MiddleLeft:
                        _stringFormat.LineAlignment = StringAlignment.Center;
                        _stringFormat.Alignment = StringAlignment.Near;
                        break;
                    case ContentAlignment.MiddleRight:
                        _stringFormat.LineAlignment = StringAlignment.Center;
                        _stringFormat.Alignment = StringAlignment.Far;
                        break;
                    case ContentAlignment.TopCenter:
                        _stringFormat.LineAlignment = StringAlignment.Near;
                        _stringFormat.Alignment = StringAlignment.Center;
                        break;
                    case ContentAlignment.TopLeft:
                        _stringFormat.LineAlignment = StringAlignment.Near;
                        _stringFormat.Alignment = StringAlignment.Near;
                        break;
                    case ContentAlignment.TopRight:
                        _stringFormat.LineAlignment = StringAlignment.Near;
                        _stringFormat.Alignment = StringAlignment.Far;
                        break;
                }
                this.Invalidate();
            }
        }

        public override Font Font
        {
            get
            {
                return base.Font;
            }
            // The measured text size depends on the font, so a new font goes through updateSize.
            set
            {
                base.Font = value;
                updateSize();
            }
        }

        public ShadowLabel()
        {
            // Set here directly rather than through the textAlignment setter; Near and Center
            // match the initial MiddleLeft value.
            _stringFormat = new StringFormat();
            _stringFormat.Alignment = StringAlignment.Near;
            _stringFormat.LineAlignment = StringAlignment.Center;
            InitializeComponent();

            // With all painting done in OnPaint into a double buffer, and the background erase
            // step skipped, the text is not flickered by a separate erase.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
        }

        /// <summary>
        /// Does nothing to the size when autoSize is off, but still invalidates. Measured sizes are
        /// truncated, then padded: a measured 40.7 × 15.3 gives Width 46 and Height 17.
        /// </summary>
        private void updateSize()
        {
            if (_autoSize)
            {
                using (Graphics g = this.CreateGraphics())
                {
                    SizeF size = g.MeasureString(_text, this.Font);
                    this.Width = (int)size.Width + 6;
                    this.Height = (int)size.Height + 2;
                }
            }
            this.Invalidate();
        }

        public long drawingTime;

        protected override void OnPaint(PaintEventArgs e)
        {
            RectangleF rect = new RectangleF(0, 0, Width, Height);
            // Same size as the client area but one pixel lower, so the shadow peeks out beneath
            // the glyphs.
            RectangleF rectShadow = new RectangleF(0, 1, Width, Height);

            // When antiAlias is off, the hint is left as the Graphics object already had it.
            if (_antiAlias)
            {
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            }

            e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            e.Graphics.CompositingQuality = CompositingQuality.HighQuality;
            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;

            
            // Drawn before the main text so the main text covers it.
            if (_drawShadow)
            {
                using (SolidBrush brush = new SolidBrush(SHADOW_COLOR))
                {
                    e.Graphics.DrawString(_text, Font, brush, rectShadow, _stringFormat);
                }
            }

            // The gradient runs top to bottom over the client area. With useGradient off, both
            // ends are ForeColor, giving a solid fill.
            using (LinearGradientBrush brush = new LinearGradientBrush(ClientRectangle, _useGradient ? _gradientColor : ForeColor, ForeColor, LinearGradientMode.Vertical))
            {
                e.Graphics.DrawString(_text, Font, brush, rect, _stringFormat);
            }
        }
    }
}
