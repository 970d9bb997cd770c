using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RalraRex.Scheduling
{
    partial class DayOfMonthSelector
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
            this.lastDayCheckbox = new System.Windows.Forms.CheckBox();
            this.selectAllButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lastDayCheckbox
            // 
            this.lastDayCheckbox.Appearance = System.Windows.Forms.Appearance.Button;
            this.lastDayCheckbox.AutoSize = true;
            this.lastDayCheckbox.Location = new System.Drawing.Point(151, 83);
            this.lastDayCheckbox.Name = "lastDayCheckbox";
            this.lastDayCheckbox.Size = new System.Drawing.Size(59, 23);
            this.lastDayCheckbox.TabIndex = 0;
            this.lastDayCheckbox.Text = "Last Day";
            this.lastDayCheckbox.UseVisualStyleBackColor = true;
            this.lastDayCheckbox.Click += new System.EventHandler(dayClickHandler);
            // 
            // selectAllButton
            // 
            this.selectAllButton.Location = new System.Drawing.Point(0, 83);
            this.selectAllButton.Name = "selectAllButton";
            this.selectAllButton.Size = new System.Drawing.Size(75, 23);
            this.selectAllButton.TabIndex = 1;
            this.selectAllButton.Text = "Select All";
            this.selectAllButton.UseVisualStyleBackColor = true;
            this.selectAllButton.Click += new System.EventHandler(this.selectAllButton_Click);
            // 
            // DayOfMonthSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.selectAllButton);
            this.Controls.Add(this.lastDayCheckbox);
            this.Name = "DayOfMonthSelector";
            this.Size = new System.Drawing.Size(296, 110);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox lastDayCheckbox;
        private System.Windows.Forms.Button selectAllButton;
	}
}
