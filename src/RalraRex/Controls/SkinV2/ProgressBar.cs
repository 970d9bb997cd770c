using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Extended;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace RalraRex.Controls.SkinV2
{
    /// <summary>
    /// A skin progress bar. value (0..1) is the progress; with AnimateProgress the fill moves toward
    /// it at ProgressAnimationSpeed (a rate per second, higher is quicker), without it the fill jumps.
    /// A drop in value is shown at once. With AnimatePattern diagonal stripes move along the fill at
    /// PatternAnimationSpeed. subBarValue (0..1) is a thin strip along the bottom. The PINPONG theme
    /// stands for a progress not known yet: it ignores value and bounces a block from end to end.
    /// </summary>
    [ComVisible(false)]
    public class ProgressBar : FastDrawPictureBox
    {
        public enum ColorThemeType
        {
            BLUE,
            GHOST,
            PINPONG
        }

        /// <summary>
        /// Distance in pixels from one stripe to the next. The stripe is half of it, and
        /// _patternOffset wraps at it so the pattern repeats without a seam.
        /// </summary>
        private const int STRIPE_WIDTH = 16;
        /// <summary>
        /// At PatternAnimationSpeed 1 the stripes move 40 px a second, which is 2.5 stripe periods.
        /// </summary>
        private const float STRIPE_PIXELS_PER_SECOND = 40f;
        /// <summary>
        /// The PINPONG block is a quarter of the inner width. At the default 150 px that is (149 -
        /// 2) * 0.25 = 36.75 px.
        /// </summary>
        private const float PINPONG_BLOCK = 0.25f;

        private System.Windows.Forms.Timer _timer;
        private DateTime _lastTick = DateTime.Now;
        private float _value = 0f;
        /// <summary>
        /// _shownValue is what is painted. It trails _value only while AnimateProgress is on and
        /// the value has risen.
        /// </summary>
        private float _shownValue = 0f;
        private float _subBarValue = 0f;
        private float _shownSubBarValue = 0f;
        private float _patternOffset = 0f;
        /// <summary>
        /// 0 puts the block at the left end and 1 at the right. _pinPongDirection is always +1 or
        /// -1.
        /// </summary>
        private float _pinPongPosition = 0f;
        private int _pinPongDirection = 1;
        private bool _animatePattern = false;
        private bool _animateProgress = false;
        private ColorThemeType _colorThemeType = ColorThemeType.BLUE;

        public float PatternAnimationSpeed { get; set; } = 1f;
        public float ProgressAnimationSpeed { get; set; } = 1f;

        public ProgressBar()
        {
            this.Size = new Size(150, 19);
            _timer = new System.Windows.Forms.Timer();
            // 40 ms gives 25 ticks a second. Each tick moves things by the real time elapsed, so a
            // late tick does not slow the animation.
            _timer.Interval = 40;
            _timer.Tick += timer_Tick;
        }

        public bool AnimatePattern
        {
            get { return _animatePattern; }
            // Turning it off leaves _patternOffset as it was, so the stripes stop in place.
            set { _animatePattern = value; this.Invalidate(); }
        }

        public bool AnimateProgress
        {
            get { return _animateProgress; }
            // Turning it off mid-animation leaves the fill where it is until value or subBarValue
            // is set again.
            set { _animateProgress = value; this.Invalidate(); }
        }

        public ColorThemeType colorThemeType
        {
            get { return _colorThemeType; }
            set { _colorThemeType = value; this.Invalidate(); }
        }

        public float value
        {
            get { return _value; }
            set
            {
                _value = clamp(value);
                // A drop, or any change with animation off, is shown at once. Only a rise is eased
                // in by the timer.
                if (!_animateProgress || _value < _shownValue)
                {
                    _shownValue = _value;
                }
                this.Invalidate();
            }
        }

        public float subBarValue
        {
            get { return _subBarValue; }
            set
            {
                _subBarValue = clamp(value);
                if (!_animateProgress || _subBarValue < _shownSubBarValue)
                {
                    _shownSubBarValue = _subBarValue;
                }
                this.Invalidate();
            }
        }

        private static float clamp(float v)
        {
            // NaN compares false with everything, so it has to be tested on its own. Without this
            // test it would reach the drawing code. +Infinity becomes 1 below.
            if (float.IsNaN(v) || v < 0f)
                return 0f;
            return (v > 1f) ? 1f : v;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Restarting the clock keeps the time before the handle existed out of the first step.
            _lastTick = DateTime.Now;
            // The timer runs only while a handle exists, and a recreated handle starts it again.
            _timer.Start();
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            _timer.Stop();
            base.OnHandleDestroyed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is not held in a container, so it is disposed here.
                _timer.Dispose();
            }
            base.Dispose(disposing);
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            // Capped at 0.2 s, so after a stall the bar moves one slow step instead of jumping. A
            // 3 s stall counts as 0.2 s.
            float seconds = Math.Min(0.2f, (float)(now - _lastTick).TotalSeconds);
            _lastTick = now;
            // The clock still advances while the bar is hidden, so showing it again does not
            // replay the hidden time.
            if (!this.Visible)
                return;

            bool changed = false;
            if (_animateProgress)
            {
                // The gap to the target closes at ProgressAnimationSpeed per second, so it eases in.
                float step = 1f - (float)Math.Exp(-ProgressAnimationSpeed * seconds);
                // At speed 1 and a 40 ms tick, step = 1 - e^-0.04 ≈ 0.039. About 3.9 % of the
                // remaining gap closes per tick, and the gap halves in about 0.69 s.
                changed |= approach(ref _shownValue, _value, step);
                changed |= approach(ref _shownSubBarValue, _subBarValue, step);
            }
            if (_colorThemeType == ColorThemeType.PINPONG)
            {
                // PINPONG shares PatternAnimationSpeed: at 1 the block crosses the track, from
                // position 0 to 1, in one second.
                _pinPongPosition += _pinPongDirection * PatternAnimationSpeed * seconds;
                // At either end the position is pulled back into 0..1 and the direction flips. Any
                // overshoot is dropped, not reflected.
                if (_pinPongPosition >= 1f || _pinPongPosition <= 0f)
                {
                    _pinPongPosition = clamp(_pinPongPosition);
                    _pinPongDirection = -_pinPongDirection;
                }
                // PINPONG repaints on every tick, even when nothing else moved.
                changed = true;
            }
            if (_animatePattern)
            {
                // The offset stays below 16. At speed 1 with a 40 ms tick it moves 1.6 px. Since
                // the stripe loop starts one period early, the wrap does not show as a jump.
                _patternOffset = (_patternOffset + PatternAnimationSpeed * seconds * STRIPE_PIXELS_PER_SECOND) % STRIPE_WIDTH;
                changed = true;
            }
            if (changed)
                this.Invalidate();
        }

        private static bool approach(ref float shown, float target, float step)
        {
            // Exact equality ends the animation. The snap below makes sure it is reached, rather
            // than approached forever.
            if (shown == target)
                return false;
            shown += (target - shown) * step;
            // Within 0.0005 of the target, which is under a pixel on bars narrower than 2000 px,
            // the value snaps to it so the timer stops repainting.
            if (Math.Abs(target - shown) < 0.0005f)
                shown = target;
            // true tells the timer a repaint is needed.
            return true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // One less than the size, so the 1 px border lies inside the client area.
                float w = this.Width - 1;
                float h = this.Height - 1;
                // Too small for the rounded shapes; only the parent's background shows.
                if (w < 4 || h < 4)
                    return;

                Color top, bottom, border, subBar;
                // BLUE and PINPONG share the blue colours.
                if (_colorThemeType == ColorThemeType.GHOST)
                {
                    top = Color.FromArgb(240, 247, 251);
                    bottom = Color.FromArgb(196, 218, 232);
                    border = Color.FromArgb(150, 182, 204);
                    subBar = Color.FromArgb(200, 56, 148, 212);
                }
                else
                {
                    top = Color.FromArgb(128, 200, 244);
                    bottom = Color.FromArgb(38, 137, 206);
                    border = Color.FromArgb(52, 118, 168);
                    subBar = Color.FromArgb(200, 20, 84, 140);
                }

                using (ExtendedGraphics exg = new ExtendedGraphics(g))
                {
                    // track
                    using (LinearGradientBrush br = new LinearGradientBrush(new PointF(0, 0), new PointF(0, h + 1), Color.White, Color.FromArgb(232, 240, 246)))
                    {
                        exg.FillRoundRectangle(br, 0, 0, w, h, 3);
                    }

                    // fill
                    float inner = w - 2;
                    // The fill sits 1 px inside the border on each side, hence inner = w - 2. At
                    // 150 px wide with value 0.5: w = 149, inner = 147, fillW = 73.5.
                    float fillX = 1;
                    float fillW = inner * _shownValue;
                    if (_colorThemeType == ColorThemeType.PINPONG)
                    {
                        fillW = inner * PINPONG_BLOCK;
                        // The block slides over the free space inner - fillW, so at position 1 its
                        // right edge meets the track's right end.
                        fillX = 1 + (inner - fillW) * _pinPongPosition;
                    }
                    // A fill under 1 px is not drawn, so value 0 shows only the track.
                    if (fillW >= 1)
                    {
                        using (GraphicsPath fillPath = ExtendedGraphics.GetRoundedRect(fillX, 1, fillW, h - 2, 2))
                        {
                            using (LinearGradientBrush br = new LinearGradientBrush(new PointF(0, 1), new PointF(0, h), top, bottom))
                            {
                                g.FillPath(br, fillPath);
                            }
                            // The clip is saved and restored so the stripes stay inside the
                            // rounded fill, while the sub bar and border draw unclipped.
                            Region oldClip = g.Clip;
                            g.SetClip(fillPath, CombineMode.Intersect);
                            using (SolidBrush stripe = new SolidBrush(Color.FromArgb(50, 255, 255, 255)))
                            {
                                // Each stripe is a parallelogram leaning right by h. Starting h
                                // plus one period left of the fill covers its left end for any
                                // offset.
                                for (float x = fillX - h - STRIPE_WIDTH + _patternOffset; x < fillX + fillW; x += STRIPE_WIDTH)
                                {
                                    // STRIPE_WIDTH / 2 is integer division, giving 8 px stripes
                                    // with 8 px gaps.
                                    g.FillPolygon(stripe, new PointF[] {
                                        new PointF(x, h), new PointF(x + h, 0),
                                        new PointF(x + h + STRIPE_WIDTH / 2, 0), new PointF(x + STRIPE_WIDTH / 2, h) });
                                }
                            }
                            g.Clip = oldClip;
                        }
                    }

                    // sub bar
                    if (_shownSubBarValue > 0 && _colorThemeType != ColorThemeType.PINPONG)
                    {
                        using (SolidBrush br = new SolidBrush(subBar))
                        {
                            // A 3 px strip along the bottom, drawn after the clip is restored.
                            g.FillRectangle(br, 1, h - 3, inner * _shownSubBarValue, 3);
                        }
                    }

                    // The border is drawn last, so it covers the edges of the fill and the sub
                    // bar.
                    using (Pen p = new Pen(border))
                    {
                        exg.DrawRoundRectangle(p, 0, 0, w, h, 3);
                    }
                }
            }
            catch (Exception)
            {
                //ignore - leaves what was already drawn
            }
        }
    }
}
