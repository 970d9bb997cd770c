namespace RalraRex.DragDropV2
{
    partial class DragDropContextForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            RalraRex.Controls.SkinV2.ButtonStyle buttonStyle1 = new RalraRex.Controls.SkinV2.ButtonStyle();
            this.doneButton = new RalraRex.Controls.SkinV2.Button();
            this.dragDropPanel1 = new RalraRex.Panels.DragDropPanel();
            this.SuspendLayout();
            // 
            // doneButton
            // 
            this.doneButton.BackColor = System.Drawing.Color.Transparent;
            this.doneButton.buttonStyle = buttonStyle1;
            this.doneButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.doneButton.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(103)))), ((int)(((byte)(121)))));
            this.doneButton.hoverIcon = null;
            this.doneButton.icon = null;
            this.doneButton.iconLeftPadding = 8;
            this.doneButton.leftAlignIcon = true;
            this.doneButton.Location = new System.Drawing.Point(477, 258);
            this.doneButton.Name = "doneButton";
            this.doneButton.predifinedButtonStyle = RalraRex.Controls.SkinV2.ButtonStyleFactory.ButtonStyles.Blue;
            this.doneButton.radius = 3F;
            this.doneButton.showBackground = true;
            this.doneButton.showIconSeperator = false;
            this.doneButton.Size = new System.Drawing.Size(79, 29);
            this.doneButton.TabIndex = 1;
            this.doneButton.text = "Done";
            this.doneButton.textAlignment = System.Drawing.StringAlignment.Near;
            this.doneButton.Visible = false;
            this.doneButton.Click += new System.EventHandler(this.doneButton_Click);
            // 
            // dragDropPanel1
            // 
            this.dragDropPanel1.AutoSize = true;
            this.dragDropPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.dragDropPanel1.BackColor = System.Drawing.Color.Transparent;
            this.dragDropPanel1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(116)))), ((int)(((byte)(116)))), ((int)(((byte)(116)))));
            this.dragDropPanel1.fromContextMenu = false;
            this.dragDropPanel1.Location = new System.Drawing.Point(10, 10);
            this.dragDropPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.dragDropPanel1.MaximumSize = new System.Drawing.Size(563, 216);
            this.dragDropPanel1.MinimumSize = new System.Drawing.Size(560, 245);
            this.dragDropPanel1.Name = "dragDropPanel1";
            this.dragDropPanel1.Padding = new System.Windows.Forms.Padding(10, 0, 10, 10);
            this.dragDropPanel1.Size = new System.Drawing.Size(560, 245);
            this.dragDropPanel1.TabIndex = 0;
            // 
            // DragDropContextForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(580, 298);
            this.Controls.Add(this.doneButton);
            this.Controls.Add(this.dragDropPanel1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DragDropContextForm";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.Text = "DragDropForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private RalraRex.Panels.DragDropPanel dragDropPanel1;
        private RalraRex.Controls.SkinV2.Button doneButton;
    }
}
