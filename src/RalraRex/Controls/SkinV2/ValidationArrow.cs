/*
 * Shows a fixed 17 by 12 validation arrow from the skin resources as a centred background image,
 * with user-painted, double-buffered drawing.
 */
using System.Windows.Forms;
using CyteRix.Controls.SkinV2;
using System.Runtime.InteropServices;

namespace RalraRex.Controls.SkinV2
{
    [ComVisible(false)]
    public class ValidationArrow : FastDrawPictureBox
    {
        private System.ComponentModel.IContainer components = null;

        public ValidationArrow()
        {
            InitializeComponent();
            // InitializeComponent runs first, so the image is set after the designer layout has
            // already fixed the size and centred layout.
            this.BackgroundImage = SkinResources.validationArrow;
            // With these three flags, all painting happens in WM_PAINT into an off-screen buffer,
            // which cuts flicker.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
        }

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
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.Name = "ValidationArrow";
            this.Size = new System.Drawing.Size(17, 12);
            this.ResumeLayout(false);
        }
    }
}
