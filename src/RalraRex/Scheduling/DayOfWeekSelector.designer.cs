using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RalraRex.Scheduling {
    partial class DayOfWeekSelector {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.LinkLabel mondayLabel;
        private System.Windows.Forms.LinkLabel tuesdayLabel;
        private System.Windows.Forms.LinkLabel wednesdayLabel;
        private System.Windows.Forms.LinkLabel thursdayLabel;
        private System.Windows.Forms.LinkLabel fridayLabel;
        private System.Windows.Forms.LinkLabel saturdayLabel;
        private System.Windows.Forms.LinkLabel sundayLabel;
        private System.Windows.Forms.LinkLabel weekOneLabel;
        private System.Windows.Forms.LinkLabel weekTwoLabel;
        private System.Windows.Forms.LinkLabel weekThreeLabel;
        private System.Windows.Forms.LinkLabel lastWeekLabel;
        private System.Windows.Forms.LinkLabel weekFourLabel;

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.mondayLabel = new System.Windows.Forms.LinkLabel();
            this.tuesdayLabel = new System.Windows.Forms.LinkLabel();
            this.wednesdayLabel = new System.Windows.Forms.LinkLabel();
            this.thursdayLabel = new System.Windows.Forms.LinkLabel();
            this.fridayLabel = new System.Windows.Forms.LinkLabel();
            this.saturdayLabel = new System.Windows.Forms.LinkLabel();
            this.sundayLabel = new System.Windows.Forms.LinkLabel();
            this.weekOneLabel = new System.Windows.Forms.LinkLabel();
            this.weekTwoLabel = new System.Windows.Forms.LinkLabel();
            this.weekThreeLabel = new System.Windows.Forms.LinkLabel();
            this.lastWeekLabel = new System.Windows.Forms.LinkLabel();
            this.weekFourLabel = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // mondayLabel
            // 
            this.mondayLabel.Location = new System.Drawing.Point(56, 6);
            this.mondayLabel.Name = "mondayLabel";
            this.mondayLabel.Size = new System.Drawing.Size(15, 13);
            this.mondayLabel.TabIndex = 35;
            this.mondayLabel.TabStop = true;
            this.mondayLabel.Tag = "0";
            this.mondayLabel.Text = "M";
            this.mondayLabel.Click += new System.EventHandler(this.dayClickHandler);
            // 
            // tuesdayLabel
            // 
            this.tuesdayLabel.Location = new System.Drawing.Point(79, 6);
            this.tuesdayLabel.Name = "tuesdayLabel";
            this.tuesdayLabel.Size = new System.Drawing.Size(15, 13);
            this.tuesdayLabel.TabIndex = 36;
            this.tuesdayLabel.TabStop = true;
            this.tuesdayLabel.Tag = "1";
            this.tuesdayLabel.Text = "T";
            this.tuesdayLabel.Click += new System.EventHandler(this.dayClickHandler);
            // 
            // wednesdayLabel
            // 
            this.wednesdayLabel.Location = new System.Drawing.Point(101, 6);
            this.wednesdayLabel.Name = "wednesdayLabel";
            this.wednesdayLabel.Size = new System.Drawing.Size(15, 13);
            this.wednesdayLabel.TabIndex = 37;
            this.wednesdayLabel.TabStop = true;
            this.wednesdayLabel.Tag = "2";
            this.wednesdayLabel.Text = "W";
            this.wednesdayLabel.Click += new System.EventHandler(this.dayClickHandler);
            // 
            // thursdayLabel
            // 
            this.thursdayLabel.Location = new System.Drawing.Point(125, 6);
            this.thursdayLabel.Name = "thursdayLabel";
            this.thursdayLabel.Size = new System.Drawing.Size(15, 13);
            this.thursdayLabel.TabIndex = 38;
            this.thursdayLabel.TabStop = true;
            this.thursdayLabel.Tag = "3";
            this.thursdayLabel.Text = "T";
            this.thursdayLabel.Click += new System.EventHandler(this.dayClickHandler);
            // 
            // fridayLabel
            // 
            this.fridayLabel.Location = new System.Drawing.Point(148, 6);
            this.fridayLabel.Name = "fridayLabel";
            this.fridayLabel.Size = new System.Drawing.Size(15, 13);
            this.fridayLabel.TabIndex = 39;
            this.fridayLabel.TabStop = true;
            this.fridayLabel.Tag = "4";
            this.fridayLabel.Text = "F";
            this.fridayLabel.Click += new System.EventHandler(this.dayClickHandler);
            // 
            // saturdayLabel
            // 
            this.saturdayLabel.Location = new System.Drawing.Point(171, 6);
            this.saturdayLabel.Name = "saturdayLabel";
            this.saturdayLabel.Size = new System.Drawing.Size(15, 13);
            this.saturdayLabel.TabIndex = 40;
            this.saturdayLabel.TabStop = true;
            this.saturdayLabel.Tag = "5";
            this.saturdayLabel.Text = "S";
            this.saturdayLabel.Click += new System.EventHandler(this.dayClickHandler);
            // 
            // sundayLabel
            // 
            this.sundayLabel.Location = new System.Drawing.Point(194, 6);
            this.sundayLabel.Name = "sundayLabel";
            this.sundayLabel.Size = new System.Drawing.Size(15, 13);
            this.sundayLabel.TabIndex = 41;
            this.sundayLabel.TabStop = true;
            this.sundayLabel.Tag = "6";
            this.sundayLabel.Text = "S";
            this.sundayLabel.Click += new System.EventHandler(this.dayClickHandler);
            // 
            // weekOneLabel
            // 
            this.weekOneLabel.Location = new System.Drawing.Point(6, 28);
            this.weekOneLabel.Name = "weekOneLabel";
            this.weekOneLabel.Size = new System.Drawing.Size(45, 13);
            this.weekOneLabel.TabIndex = 42;
            this.weekOneLabel.TabStop = true;
            this.weekOneLabel.Tag = "0";
            this.weekOneLabel.Text = "First";
            this.weekOneLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.weekOneLabel.Click += new System.EventHandler(this.weekClickHandler);
            // 
            // weekTwoLabel
            // 
            this.weekTwoLabel.Location = new System.Drawing.Point(6, 50);
            this.weekTwoLabel.Name = "weekTwoLabel";
            this.weekTwoLabel.Size = new System.Drawing.Size(45, 13);
            this.weekTwoLabel.TabIndex = 43;
            this.weekTwoLabel.TabStop = true;
            this.weekTwoLabel.Tag = "1";
            this.weekTwoLabel.Text = "Second";
            this.weekTwoLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.weekTwoLabel.Click += new System.EventHandler(this.weekClickHandler);
            // 
            // weekThreeLabel
            // 
            this.weekThreeLabel.Location = new System.Drawing.Point(6, 72);
            this.weekThreeLabel.Name = "weekThreeLabel";
            this.weekThreeLabel.Size = new System.Drawing.Size(45, 13);
            this.weekThreeLabel.TabIndex = 44;
            this.weekThreeLabel.TabStop = true;
            this.weekThreeLabel.Tag = "2";
            this.weekThreeLabel.Text = "Third";
            this.weekThreeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.weekThreeLabel.Click += new System.EventHandler(this.weekClickHandler);
            // 
            // lastWeekLabel
            // 
            this.lastWeekLabel.Location = new System.Drawing.Point(6, 116);
            this.lastWeekLabel.Name = "lastWeekLabel";
            this.lastWeekLabel.Size = new System.Drawing.Size(45, 13);
            this.lastWeekLabel.TabIndex = 46;
            this.lastWeekLabel.TabStop = true;
            this.lastWeekLabel.Tag = "4";
            this.lastWeekLabel.Text = "Last";
            this.lastWeekLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lastWeekLabel.Click += new System.EventHandler(this.weekClickHandler);
            // 
            // weekFourLabel
            // 
            this.weekFourLabel.Location = new System.Drawing.Point(6, 94);
            this.weekFourLabel.Name = "weekFourLabel";
            this.weekFourLabel.Size = new System.Drawing.Size(45, 13);
            this.weekFourLabel.TabIndex = 45;
            this.weekFourLabel.TabStop = true;
            this.weekFourLabel.Tag = "3";
            this.weekFourLabel.Text = "Fourth";
            this.weekFourLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.weekFourLabel.Click += new System.EventHandler(this.weekClickHandler);
            // 
            // DayOfWeekSelector
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.lastWeekLabel);
            this.Controls.Add(this.weekFourLabel);
            this.Controls.Add(this.weekThreeLabel);
            this.Controls.Add(this.weekTwoLabel);
            this.Controls.Add(this.weekOneLabel);
            this.Controls.Add(this.sundayLabel);
            this.Controls.Add(this.saturdayLabel);
            this.Controls.Add(this.fridayLabel);
            this.Controls.Add(this.thursdayLabel);
            this.Controls.Add(this.wednesdayLabel);
            this.Controls.Add(this.tuesdayLabel);
            this.Controls.Add(this.mondayLabel);
            this.Name = "DayOfWeekSelector";
            this.Size = new System.Drawing.Size(231, 145);
            this.Click += new System.EventHandler(this.dayClickHandler);
            this.ResumeLayout(false);

        }
    }
}
