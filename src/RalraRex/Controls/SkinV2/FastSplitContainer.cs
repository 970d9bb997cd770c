using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace RalraRex.Controls.SkinV2
{
    [ComVisible(false)]
    public class FastSplitContainer : SplitContainer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only when disposing is true, not on the finalizer path.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion

        public FastSplitContainer()
            : base()
        {
            InitializeComponent();
            // AllPaintingInWmPaint only takes effect with UserPaint. Together with
            // OptimizedDoubleBuffer, painting goes through an off-screen buffer to reduce flicker.
            this.SetStyle(ControlStyles.UserPaint, true);
            // Turn on double buffering
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public FastSplitContainer(System.ComponentModel.IContainer container)
        {
            // Adding this control to the container makes the container dispose it along with
            // itself.
            container.Add(this);

            InitializeComponent();

            this.SetStyle(ControlStyles.UserPaint, true);
            // Turn on double buffering
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }
    }
}
