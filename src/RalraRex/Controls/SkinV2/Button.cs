/*
 * Draws a custom push button: a rounded background with a vertical gradient, a border and a
 * drop-shadow line, an optional icon with an optional separate hover icon on the left or right, an
 * optional separator line beside the icon, and text with a shadow. The mouse and keyboard
 * overrides only flip two flags, hoverState and mouseDown, and then invalidate. OnPaint reads
 * those flags to reverse the gradient, choose which icon to draw and shift the content one pixel
 * down and right while pressed. Enter or Space behaves like a press and raises Click and
 * MouseClick on release. Most property setters store their value and invalidate so the next paint
 * shows it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Extended;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace RalraRex.Controls.SkinV2
{
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class Button : FastDrawPictureBox
    {
        /// <summary>
        /// Starts with the Blue style; the buttonStyle getter also falls back to Blue whenever this
        /// field is null.
        /// </summary>
        ButtonStyle _buttonStyle = ButtonStyleFactory.getButtonStyle(ButtonStyleFactory.ButtonStyles.Blue);
        /// <summary>
        /// Corner radius for the rounded fill, the border and the overlay; it also insets both ends
        /// of the bottom shadow line.
        /// </summary>
        float _radius = 3;
        /// <summary>
        /// Gap between the icon and whichever edge it is aligned to; OnPaint doubles it when
        /// placing the text and the separator.
        /// </summary>
        int _iconLeftPadding = 8;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Only remembers the last enum chosen; assigning buttonStyle directly does not update it,
        /// so the two can disagree.
        /// </summary>
        private ButtonStyleFactory.ButtonStyles _predifinedButtonStyle;
        private bool hoverState = false;
        private bool mouseDown = false;
        /// <summary>
        /// One shared format for the shadow text, the main text and textAlignment; it is created in
        /// the constructor and disposed in Dispose.
        /// </summary>
        private StringFormat _stringFormat;
        private Bitmap _icon;
        private Bitmap _hoverIcon;
        private string _text = null;
        private bool _showBackground = true;
        private bool _leftAlignIcon = true;
        private bool _showIconSeperator = false;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                // The constructor always creates this format, so it is non-null here.
                _stringFormat.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Button
            // 
            this.Name = "Button";
            this.Size = new System.Drawing.Size(180, 50);
            this.ResumeLayout(false);
        }

        public Button()
        {
            // NoWrap keeps the caption on one line; it is centered both ways by default, and only
            // the horizontal alignment is exposed through textAlignment.
            _stringFormat = new StringFormat(StringFormatFlags.NoWrap);
            _stringFormat.Alignment = StringAlignment.Center;
            _stringFormat.LineAlignment = StringAlignment.Center;

            this.InitializeComponent();
            // The control paints itself entirely in OnPaint, double-buffered to avoid flicker on
            // the frequent invalidations.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            // The flag is set before invalidating so the repaint sees the new hover state.
            this.hoverState = true;
            base.OnMouseEnter(e);
            this.Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            this.hoverState = false;
            base.OnMouseLeave(e);
            this.Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.mouseDown = true;
            base.OnMouseDown(e);
            this.Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            this.mouseDown = false;
            base.OnMouseUp(e);
            this.Invalidate();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Enter or Space sets the same flag as the mouse, so the keyboard press gets the
            // pressed look.
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space)
            {
                this.mouseDown = true;
            }
            base.OnKeyDown(e);
            this.Invalidate();
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space)
            {
                this.mouseDown = false;
            }
            base.OnKeyUp(e);
            // On release, both Click and MouseClick handlers fire; the synthetic MouseClick
            // reports the left button, one click, at point (1,1) with zero wheel delta.
            if(e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space){
                this.OnClick(new EventArgs());
                this.OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
            }
            this.Invalidate();
        }

        /// <summary>
        /// Repaints on focus changes, although OnPaint itself never reads the focus state.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            this.Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            this.Invalidate();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Any exception thrown while painting abandons the rest of this paint without being
            // reported.
            try
            {
                // The bottom row is left for the shadow line and the right column for the border;
                // for a 180x50 button, w = 179 and h = 48, and the shadow sits at y = 49.
                int h = this.Height - 2;
                int w = this.Width - 1;

                using (ExtendedGraphics exg = new ExtendedGraphics(e.Graphics))
                {
                    //paint button
                    if (_showBackground)
                    {
                        // Hovering swaps the two gradient colours, which flips the gradient upside
                        // down.
                        using (LinearGradientBrush br = new LinearGradientBrush(new Point(0, 0), new Point(0, h), (hoverState) ? buttonStyle.BOTTOM_GRADIENT : buttonStyle.TOP_GRADIENT, (hoverState) ? buttonStyle.TOP_GRADIENT : buttonStyle.BOTTOM_GRADIENT))
                        {
                            exg.FillRoundRectangle(br, 0, 0, w, h, _radius);
                        }
                        using (Pen p = new Pen(buttonStyle.BORDER))
                        {
                            exg.DrawRoundRectangle(p, 0, 0, w, h, _radius);
                            p.Color = buttonStyle.DROP_SHADOW;
                            e.Graphics.DrawLine(p, _radius, this.Height - 1, w - _radius, this.Height - 1);
                        }
                    }
                    //paint icon
                    float iconTop = ((mouseDown) ? 1 : 0) + 1;
                    // The normal icon is drawn unless the button is hovered and a hover icon
                    // exists; a hover icon with no normal icon appears only while hovering.
                    if (((_icon != null && !hoverState) || (_hoverIcon == null && _icon != null)))
                    {
                        // Integer division centers the icon vertically: with h = 48 and a 16-pixel
                        // icon, iconTop = 1 + 16 = 17, or 18 while pressed.
                        iconTop += (h - _icon.Height) / 2;
                        if (_leftAlignIcon)
                        { e.Graphics.DrawImage(this.icon, _iconLeftPadding + ((mouseDown) ? 1 : 0), iconTop); }
                        else
                        { e.Graphics.DrawImage(this.icon, (w - _iconLeftPadding - this.icon.Width + ((mouseDown) ? 1 : 0)), iconTop); }
                    }
                    else if (this.hoverState && hoverIcon != null)
                    {
                        iconTop += (h - _hoverIcon.Height) / 2;
                        if (_leftAlignIcon)
                        {
                            e.Graphics.DrawImage(this.hoverIcon, _iconLeftPadding + ((mouseDown) ? 1 : 0), iconTop);
                        }
                        else
                        {
                            // Right-aligned position example: with w = 179, padding 8 and a
                            // 16-pixel icon, x = 155 (156 while pressed).
                            e.Graphics.DrawImage(this.hoverIcon, w - _iconLeftPadding - this.hoverIcon.Width + ((mouseDown) ? 1 : 0), iconTop);
                        }
                    }
                    // The separator position is computed from the normal icon's width, even when
                    // the hover icon is the one drawn.
                    if (_showIconSeperator && _icon != null)
                    {
                        using (Pen p = new Pen(buttonStyle.BORDER))
                        {
                            int seperatorPosX = 0;
                            if (_leftAlignIcon)
                            {
                                // With a 16-pixel icon and padding 8: 16 + 14 - 1 = 29.
                                seperatorPosX = _icon.Width + ((_iconLeftPadding - 1) * 2) - 1;
                            }
                            else
                            {
                                // With w = 179, padding 8 and a 16-pixel icon: 179 - 18 - 16 - 1 =
                                // 144.
                                seperatorPosX = w - ((_iconLeftPadding + 1) * 2) - icon.Width - 1;
                            }
                            e.Graphics.DrawLine(p, seperatorPosX, 0, seperatorPosX, h);
                            // A half-transparent white line one pixel to the right gives the
                            // separator a highlight edge.
                            p.Color = Color.FromArgb(100, 255, 255, 255);
                            e.Graphics.DrawLine(p, seperatorPosX + 1, 0, seperatorPosX + 1, h);
                        }
                    }
                    //paint text
                    float textLeft = 0;
                    float textRight = 0;
                    // With the icon on the left, text starts after the icon and both paddings;
                    // with a 16-pixel icon and padding 8 that is x = 32.
                    if (_icon != null)
                    {
                        if (_leftAlignIcon)
                            textLeft = (_iconLeftPadding * 2) + _icon.Width;
                        else
                            textLeft = 1;
                    }
                    textLeft += ((mouseDown) ? 1 : 0);
                    // Without an icon the text takes the whole width, whichever side the icon is
                    // set to.
                    if (_leftAlignIcon || _icon == null)
                    {
                        // Despite its name, textRight is the rectangle width: 179 - 32 = 147, and
                        // while pressed 179 - 33 + 1 = 147, so the text only shifts.
                        textRight = w - textLeft + ((mouseDown) ? 1 : 0);
                    }
                    else
                    {
                        // With the icon on the right, the width stops before the icon and both
                        // paddings (179 - 16 - 16 = 147) and gets no pressed adjustment.
                        textRight = w - (_iconLeftPadding * 2) - _icon.Width;
                    }
                    // The rectangle spans the full control height, so LineAlignment centers the
                    // text vertically.
                    RectangleF fontRect = new RectangleF(textLeft, 0 + ((mouseDown) ? 1 : 0), textRight, (float)this.Height);
                    RectangleF fontRectShadow = new RectangleF(textLeft + 1, 0 + 1 + ((mouseDown) ? 1 : 0), textRight, (float)this.Height);
                    
                    e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                    e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    e.Graphics.CompositingQuality = CompositingQuality.HighQuality;
                    e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
                    // The shadow is drawn first, one pixel down and right, so the main text lands
                    // on top of it.
                    using (SolidBrush b = new SolidBrush(buttonStyle.TEXT_DROP_SHADOW))
                    {
                        e.Graphics.DrawString(_text, this.Font, b, fontRectShadow, _stringFormat);
                        // Hover text uses the style's colour; otherwise the control's ForeColor is
                        // used.
                        b.Color = (hoverState == true) ? buttonStyle.HOVER_TEXT : this.ForeColor;
                        e.Graphics.DrawString(_text, this.Font, b, fontRect, _stringFormat);
                        
                        //paint disabled overlay
                        if (!this.Enabled && _showBackground)
                        {
                            // The translucent grey overlay is drawn after the text, so the
                            // disabled look dims everything; it is skipped when there is no
                            // background.
                            b.Color = Color.FromArgb(80, 160, 160, 160);
                            exg.FillRoundRectangle(b, 0, 0, w, h, _radius);
                        }
                    }
                }
            }
            catch (Exception)
            {
                //ignore - something is messing with the paint
            }
        }

        //Properties
        #region Properties

        public ButtonStyleFactory.ButtonStyles predifinedButtonStyle
        {
            get
            {
                return _predifinedButtonStyle;
            }
            set
            {
                _predifinedButtonStyle = value;
                // The lookup goes through the buttonStyle setter, which invalidates.
                this.buttonStyle = ButtonStyleFactory.getButtonStyle(value);
            }
        }

        public ButtonStyle buttonStyle
        {
            get
            {
                // A null assignment therefore reads back as the Blue style.
                if (_buttonStyle == null)
                {
                    _buttonStyle = ButtonStyleFactory.getButtonStyle(ButtonStyleFactory.ButtonStyles.Blue);
                }
                return _buttonStyle;
            }
            set
            {
                _buttonStyle = value;
                this.Invalidate();
            }
        }

        public float radius
        {
            get
            {
                return _radius;
            }
            set
            {
                _radius = value;
                this.Invalidate();
            }
        }

        public Bitmap icon
        {
            get
            {
                return _icon;
            }
            set
            {
                _icon = value;
                this.Invalidate();
            }
        }

        public Bitmap hoverIcon
        {
            get
            {
                return _hoverIcon;
            }
            set
            {
                _hoverIcon = value;
                this.Invalidate();
            }
        }

        public string text
        {
            get
            {
                return _text;
            }
            set
            {
                if (_text != value)
                {
                    // Called off the UI thread, the setter re-queues itself on the UI thread and
                    // returns at once, so _text is not updated yet when it returns.
                    if (this.InvokeRequired)
                    {
                        this.BeginInvoke(new MethodInvoker(() => { this.text = value; }));
                    }
                    else
                    {
                        // OnPaint draws this field, not the base Text property.
                        _text = value;
                        this.Invalidate();
                    }
                }
            }
        }

        public int iconLeftPadding
        {
            get
            {
                return _iconLeftPadding;
            }
            set
            {
                _iconLeftPadding = value;
                this.Invalidate();
            }
        }

        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                this.Invalidate();
            }
        }

        public bool showBackground
        {
            get
            {
                return _showBackground;
            }
            set
            {
                _showBackground = value;
                this.Invalidate();
            }
        }

        public bool showIconSeperator
        {
            get
            {
                return _showIconSeperator;
            }
            set
            {
                _showIconSeperator = value;
                this.Invalidate();
            }
        }

        public StringAlignment textAlignment
        {
            get
            {
                return _stringFormat.Alignment;
            }
            set
            {
                // This changes the shared format in place, so both the shadow and the main text
                // follow it.
                _stringFormat.Alignment = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// This flag also moves the text area and the separator, not only the icon.
        /// </summary>
        public bool leftAlignIcon
        {
            set { _leftAlignIcon = value; this.Invalidate(); }
            get { return _leftAlignIcon; }
        }
        #endregion
    }
}
