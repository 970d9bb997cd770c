namespace RalraRex.Panels
{
    partial class DragDropPanel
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            RalraRex.Controls.SkinV2.ButtonStyle buttonStyle1 = new RalraRex.Controls.SkinV2.ButtonStyle();
            RalraRex.Controls.SkinV2.ButtonStyle buttonStyle2 = new RalraRex.Controls.SkinV2.ButtonStyle();
            this.initialTablePanel = new RalraRex.Controls.SkinV2.FastTableLayoutPanel(this.components);
            this.instructionLabel = new RalraRex.Controls.SkinV2.ShadowLabel();
            this.shadowLabel1 = new RalraRex.Controls.SkinV2.ShadowLabel();
            this.progressPanel1 = new RalraRex.Panels.ProgressPanel();
            this.stopButton = new RalraRex.Controls.SkinV2.Button();
            this.pauseResumeButton = new RalraRex.Controls.SkinV2.Button();
            this.titleLabel = new RalraRex.Controls.SkinV2.ShadowLabel();
            this.spinnerBox = new System.Windows.Forms.PictureBox();
            this.initialTablePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinnerBox)).BeginInit();
            this.SuspendLayout();
            // 
            // initialTablePanel
            // 
            this.initialTablePanel.ColumnCount = 1;
            this.initialTablePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.initialTablePanel.Controls.Add(this.instructionLabel, 0, 1);
            this.initialTablePanel.Controls.Add(this.shadowLabel1, 0, 0);
            this.initialTablePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.initialTablePanel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(180)))), ((int)(((byte)(191)))), ((int)(((byte)(197)))));
            this.initialTablePanel.Location = new System.Drawing.Point(0, 0);
            this.initialTablePanel.Name = "initialTablePanel";
            this.initialTablePanel.RowCount = 2;
            this.initialTablePanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.initialTablePanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.initialTablePanel.Size = new System.Drawing.Size(635, 224);
            this.initialTablePanel.TabIndex = 1;
            // 
            // instructionLabel
            // 
            this.instructionLabel.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.instructionLabel.antiAlias = true;
            this.instructionLabel.autoSize = true;
            this.instructionLabel.BackColor = System.Drawing.Color.Transparent;
            this.instructionLabel.drawShadow = true;
            this.instructionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.instructionLabel.gradientColor = System.Drawing.SystemColors.ControlText;
            this.instructionLabel.Location = new System.Drawing.Point(160, 124);
            this.instructionLabel.Margin = new System.Windows.Forms.Padding(1, 12, 1, 1);
            this.instructionLabel.Name = "instructionLabel";
            this.instructionLabel.Size = new System.Drawing.Size(314, 22);
            this.instructionLabel.TabIndex = 1;
            this.instructionLabel.text = "Simply drag and drop files here to backup";
            this.instructionLabel.textAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.instructionLabel.useGradient = false;
            // 
            // shadowLabel1
            // 
            this.shadowLabel1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.shadowLabel1.antiAlias = true;
            this.shadowLabel1.autoSize = true;
            this.shadowLabel1.BackColor = System.Drawing.Color.Transparent;
            this.shadowLabel1.drawShadow = true;
            this.shadowLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 34F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.shadowLabel1.gradientColor = System.Drawing.SystemColors.ControlText;
            this.shadowLabel1.Location = new System.Drawing.Point(212, 56);
            this.shadowLabel1.Margin = new System.Windows.Forms.Padding(2, 2, 2, 12);
            this.shadowLabel1.Name = "shadowLabel1";
            this.shadowLabel1.Size = new System.Drawing.Size(211, 44);
            this.shadowLabel1.TabIndex = 0;
            this.shadowLabel1.text = "Drag & Drop";
            this.shadowLabel1.textAlignment = System.Drawing.ContentAlignment.BottomCenter;
            this.shadowLabel1.useGradient = false;
            // 
            // progressPanel1
            // 
            this.progressPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressPanel1.BackColor = System.Drawing.Color.Transparent;
            this.progressPanel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.progressPanel1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(116)))), ((int)(((byte)(116)))), ((int)(((byte)(116)))));
            this.progressPanel1.Location = new System.Drawing.Point(3, 50);
            this.progressPanel1.Name = "progressPanel1";
            this.progressPanel1.panelColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(244)))), ((int)(((byte)(251)))));
            this.progressPanel1.Size = new System.Drawing.Size(629, 171);
            this.progressPanel1.TabIndex = 2;
            // 
            // stopButton
            // 
            this.stopButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.stopButton.BackColor = System.Drawing.Color.Transparent;
            this.stopButton.buttonStyle = buttonStyle1;
            this.stopButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 13.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.stopButton.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(103)))), ((int)(((byte)(121)))));
            this.stopButton.hoverIcon = null;
            this.stopButton.icon = CyteRix.Properties.Resources.stopIcon;
            this.stopButton.iconLeftPadding = 8;
            this.stopButton.leftAlignIcon = true;
            this.stopButton.Location = new System.Drawing.Point(556, 18);
            this.stopButton.Name = "stopButton";
            this.stopButton.predifinedButtonStyle = RalraRex.Controls.SkinV2.ButtonStyleFactory.ButtonStyles.Blue;
            this.stopButton.radius = 3F;
            this.stopButton.showBackground = true;
            this.stopButton.showIconSeperator = false;
            this.stopButton.Size = new System.Drawing.Size(74, 26);
            this.stopButton.TabIndex = 14;
            this.stopButton.text = "Stop";
            this.stopButton.textAlignment = System.Drawing.StringAlignment.Near;
            // 
            // pauseResumeButton
            // 
            this.pauseResumeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pauseResumeButton.BackColor = System.Drawing.Color.Transparent;
            this.pauseResumeButton.buttonStyle = buttonStyle2;
            this.pauseResumeButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 13.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.pauseResumeButton.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(103)))), ((int)(((byte)(121)))));
            this.pauseResumeButton.hoverIcon = null;
            this.pauseResumeButton.icon = CyteRix.Properties.Resources.pauseIcon;
            this.pauseResumeButton.iconLeftPadding = 8;
            this.pauseResumeButton.leftAlignIcon = true;
            this.pauseResumeButton.Location = new System.Drawing.Point(455, 18);
            this.pauseResumeButton.Name = "pauseResumeButton";
            this.pauseResumeButton.predifinedButtonStyle = RalraRex.Controls.SkinV2.ButtonStyleFactory.ButtonStyles.Blue;
            this.pauseResumeButton.radius = 3F;
            this.pauseResumeButton.showBackground = true;
            this.pauseResumeButton.showIconSeperator = false;
            this.pauseResumeButton.Size = new System.Drawing.Size(90, 26);
            this.pauseResumeButton.TabIndex = 13;
            this.pauseResumeButton.text = "Pause";
            this.pauseResumeButton.textAlignment = System.Drawing.StringAlignment.Near;
            // 
            // titleLabel
            // 
            this.titleLabel.antiAlias = true;
            this.titleLabel.autoSize = true;
            this.titleLabel.BackColor = System.Drawing.Color.Transparent;
            this.titleLabel.drawShadow = true;
            this.titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 16.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.titleLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(80)))), ((int)(((byte)(80)))));
            this.titleLabel.gradientColor = System.Drawing.Color.Blue;
            this.titleLabel.Location = new System.Drawing.Point(36, 18);
            this.titleLabel.Margin = new System.Windows.Forms.Padding(4);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(254, 23);
            this.titleLabel.TabIndex = 16;
            this.titleLabel.TabStop = false;
            this.titleLabel.text = "Drag Drop Backup in Progress";
            this.titleLabel.textAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            this.titleLabel.useGradient = false;
            // 
            // spinnerBox
            // 
            this.spinnerBox.Image = CyteRix.Properties.Resources.arrowSpinner;
            this.spinnerBox.Location = new System.Drawing.Point(12, 18);
            this.spinnerBox.Margin = new System.Windows.Forms.Padding(8, 3, 3, 3);
            this.spinnerBox.Name = "spinnerBox";
            this.spinnerBox.Size = new System.Drawing.Size(21, 21);
            this.spinnerBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.spinnerBox.TabIndex = 15;
            this.spinnerBox.TabStop = false;
            // 
            // DragDropPanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.initialTablePanel);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.spinnerBox);
            this.Controls.Add(this.stopButton);
            this.Controls.Add(this.pauseResumeButton);
            this.Controls.Add(this.progressPanel1);
            this.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(116)))), ((int)(((byte)(116)))), ((int)(((byte)(116)))));
            this.Name = "DragDropPanel";
            this.Size = new System.Drawing.Size(635, 224);
            this.initialTablePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spinnerBox)).EndInit();
            this.ResumeLayout(false);

        }

        private RalraRex.Controls.SkinV2.FastTableLayoutPanel initialTablePanel;
        private RalraRex.Controls.SkinV2.ShadowLabel shadowLabel1;
        private RalraRex.Controls.SkinV2.ShadowLabel instructionLabel;
        private RalraRex.Panels.ProgressPanel progressPanel1;
        private RalraRex.Controls.SkinV2.Button stopButton;
        private RalraRex.Controls.SkinV2.Button pauseResumeButton;
        private System.Windows.Forms.PictureBox spinnerBox;
        public RalraRex.Controls.SkinV2.ShadowLabel titleLabel;
    }
}
