/*
 * Shows backup progress as a skinned panel, with an overall bar, a per-file bar, and labels for
 * counts, byte sizes, percentages, the current file and the current action. The constructor starts
 * a background thread that calls updateDisplay every 200 ms. updateDisplay reads a snapshot from
 * the shared IBackupProgress field and formats every value off the UI thread. It then makes one
 * Invoke call to the thirteen-argument overload, which writes the values to the controls. Until a
 * progress object is supplied through setProgressObject or the one-argument updateDisplay, each
 * pass returns without changing anything.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using RalraRex.Controls.SkinV2;
using RalraRex.Utilities;
using System.Threading;
using CyteRix.InterApp.Remoting.RemotedObjects;
using System.ComponentModel;

namespace RalraRex.Panels
{
    [ComVisible(false)]
    public class ProgressPanel : Controls.SkinV2.Panel
    {
        private IContainer components;
        private Controls.SkinV2.ProgressBar totalProgressBar;
        private Controls.SkinV2.ShadowLabel processedLabel;
        private Controls.SkinV2.ShadowLabel pendingLabel;
        private Controls.SkinV2.ShadowLabel titleLabel;
        private Controls.SkinV2.ShadowLabel currentFileLabel;
        private Controls.SkinV2.ShadowLabel totalPercent;
        private Controls.SkinV2.ShadowLabel filePercent;
        private Controls.SkinV2.ShadowLabel currentActionLabel;
        private Controls.SkinV2.ShadowLabel shadowLabel2;
        private Controls.SkinV2.ShadowLabel shadowLabel3;
        private Controls.SkinV2.ShadowLabel fileSizeLabel;
        /// <summary>
        /// Public, unlike the other controls, so code outside the panel can reach the per-file bar
        /// directly.
        /// </summary>
        public Controls.SkinV2.ProgressBar fileProgressBar;

        /// <summary>
        /// Shared between threads: the UI thread or any caller writes it, and the polling thread
        /// reads it. Null means there is nothing to show.
        /// </summary>
        IBackupProgress _backupProgress = null;

        /// <summary>
        /// Once disposal completes, IsDisposed turns true, which ends the polling loop.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places controls at fixed pixel positions in a 563×182 panel, with the overall widgets at
        /// the top and the file widgets from y=107 down. AutoScaleMode None keeps these positions
        /// unscaled.
        /// </summary>
        private void InitializeComponent()
        {
            fileProgressBar = new Controls.SkinV2.ProgressBar();
            totalProgressBar = new Controls.SkinV2.ProgressBar();
            processedLabel = new ShadowLabel();
            pendingLabel = new ShadowLabel();
            titleLabel = new ShadowLabel();
            currentFileLabel = new ShadowLabel();
            totalPercent = new ShadowLabel();
            filePercent = new ShadowLabel();
            currentActionLabel = new ShadowLabel();
            shadowLabel2 = new ShadowLabel();
            shadowLabel3 = new ShadowLabel();
            fileSizeLabel = new ShadowLabel();
            SuspendLayout();
            fileProgressBar.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
            fileProgressBar.AnimatePattern = true;
            fileProgressBar.AnimateProgress = true;
            fileProgressBar.BackColor = Color.Transparent;
            fileProgressBar.colorThemeType = RalraRex.Controls.SkinV2.ProgressBar.ColorThemeType.BLUE;
            fileProgressBar.Location = new Point(16, 132);
            fileProgressBar.Name = "fileProgressBar";
            fileProgressBar.PatternAnimationSpeed = 0.6f;
            fileProgressBar.ProgressAnimationSpeed = 2f;
            fileProgressBar.Size = new System.Drawing.Size(528, 19);
            fileProgressBar.TabIndex = 7;
            fileProgressBar.TabStop = false;
            fileProgressBar.value = 0f;
            totalProgressBar.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
            totalProgressBar.AnimatePattern = true;
            totalProgressBar.AnimateProgress = true;
            totalProgressBar.BackColor = Color.Transparent;
            totalProgressBar.colorThemeType = RalraRex.Controls.SkinV2.ProgressBar.ColorThemeType.GHOST;
            totalProgressBar.Location = new Point(16, 39);
            totalProgressBar.Name = "totalProgressBar";
            totalProgressBar.PatternAnimationSpeed = 0.3f;
            totalProgressBar.ProgressAnimationSpeed = 0.6f;
            totalProgressBar.Size = new System.Drawing.Size(528, 19);
            totalProgressBar.TabIndex = 6;
            totalProgressBar.TabStop = false;
            totalProgressBar.value = 0f;
            processedLabel.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
            processedLabel.antiAlias = false;
            processedLabel.autoSize = false;
            processedLabel.BackColor = Color.Transparent;
            processedLabel.drawShadow = true;
            processedLabel.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel, 0);
            processedLabel.gradientColor = SystemColors.ControlText;
            processedLabel.Location = new Point(85, 61);
            processedLabel.Margin = new Padding(4, 5, 4, 5);
            processedLabel.Name = "processedLabel";
            processedLabel.Size = new System.Drawing.Size(265, 13);
            processedLabel.TabIndex = 9;
            processedLabel.TabStop = false;
            processedLabel.text = "...";
            processedLabel.textAlignment = ContentAlignment.TopLeft;
            processedLabel.useGradient = false;
            pendingLabel.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
            pendingLabel.antiAlias = false;
            pendingLabel.autoSize = false;
            pendingLabel.BackColor = Color.Transparent;
            pendingLabel.drawShadow = true;
            pendingLabel.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel, 0);
            pendingLabel.gradientColor = SystemColors.ControlText;
            pendingLabel.Location = new Point(85, 79);
            pendingLabel.Margin = new Padding(4, 5, 4, 5);
            pendingLabel.Name = "pendingLabel";
            pendingLabel.Size = new System.Drawing.Size(265, 13);
            pendingLabel.TabIndex = 10;
            pendingLabel.TabStop = false;
            pendingLabel.text = "...";
            pendingLabel.textAlignment = ContentAlignment.TopLeft;
            pendingLabel.useGradient = false;
            titleLabel.antiAlias = true;
            titleLabel.autoSize = false;
            titleLabel.BackColor = Color.Transparent;
            titleLabel.drawShadow = true;
            titleLabel.Font = new Font("Microsoft Sans Serif", 14f, FontStyle.Bold, GraphicsUnit.Pixel, 0);
            titleLabel.ForeColor = Color.Black;
            titleLabel.gradientColor = SystemColors.ControlText;
            titleLabel.Location = new Point(16, 13);
            titleLabel.Margin = new Padding(4, 5, 4, 5);
            titleLabel.Name = "titleLabel";
            titleLabel.Size = new System.Drawing.Size(430, 21);
            titleLabel.TabIndex = 11;
            titleLabel.TabStop = false;
            titleLabel.text = "Overall Progress";
            titleLabel.textAlignment = ContentAlignment.BottomLeft;
            titleLabel.useGradient = false;
            currentFileLabel.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
            currentFileLabel.antiAlias = false;
            currentFileLabel.autoSize = false;
            currentFileLabel.BackColor = Color.Transparent;
            currentFileLabel.drawShadow = true;
            currentFileLabel.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel, 0);
            currentFileLabel.gradientColor = SystemColors.ControlText;
            currentFileLabel.Location = new Point(16, 156);
            currentFileLabel.Margin = new Padding(4, 5, 4, 5);
            currentFileLabel.Name = "currentFileLabel";
            currentFileLabel.Size = new System.Drawing.Size(323, 15);
            currentFileLabel.TabIndex = 12;
            currentFileLabel.TabStop = false;
            currentFileLabel.text = "Starting...";
            currentFileLabel.textAlignment = ContentAlignment.TopLeft;
            currentFileLabel.useGradient = false;
            totalPercent.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            totalPercent.antiAlias = false;
            totalPercent.autoSize = false;
            totalPercent.BackColor = Color.Transparent;
            totalPercent.drawShadow = true;
            totalPercent.Font = new Font("Microsoft Sans Serif", 12.5f, FontStyle.Regular, GraphicsUnit.Pixel, 0);
            totalPercent.gradientColor = SystemColors.ControlText;
            totalPercent.Location = new Point(400, 16);
            totalPercent.Margin = new Padding(4, 5, 4, 5);
            totalPercent.Name = "totalPercent";
            totalPercent.Size = new System.Drawing.Size(144, 17);
            totalPercent.TabIndex = 13;
            totalPercent.TabStop = false;
            totalPercent.text = "0.00%";
            totalPercent.textAlignment = ContentAlignment.BottomRight;
            totalPercent.useGradient = false;
            filePercent.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            filePercent.antiAlias = false;
            filePercent.autoSize = false;
            filePercent.BackColor = Color.Transparent;
            filePercent.drawShadow = true;
            filePercent.Font = new Font("Microsoft Sans Serif", 12.5f, FontStyle.Regular, GraphicsUnit.Pixel, 0);
            filePercent.gradientColor = SystemColors.ControlText;
            filePercent.Location = new Point(315, 109);
            filePercent.Margin = new Padding(4, 5, 4, 5);
            filePercent.Name = "filePercent";
            filePercent.Size = new System.Drawing.Size(229, 17);
            filePercent.TabIndex = 14;
            filePercent.TabStop = false;
            filePercent.text = "0.00%";
            filePercent.textAlignment = ContentAlignment.BottomRight;
            filePercent.useGradient = false;
            currentActionLabel.antiAlias = true;
            currentActionLabel.autoSize = false;
            currentActionLabel.BackColor = Color.Transparent;
            currentActionLabel.drawShadow = true;
            currentActionLabel.Font = new Font("Microsoft Sans Serif", 14f, FontStyle.Bold, GraphicsUnit.Pixel, 0);
            currentActionLabel.ForeColor = Color.Black;
            currentActionLabel.gradientColor = SystemColors.ControlText;
            currentActionLabel.Location = new Point(16, 107);
            currentActionLabel.Margin = new Padding(4, 5, 4, 5);
            currentActionLabel.Name = "currentActionLabel";
            currentActionLabel.Size = new System.Drawing.Size(291, 20);
            currentActionLabel.TabIndex = 15;
            currentActionLabel.TabStop = false;
            currentActionLabel.text = "File Progress";
            currentActionLabel.textAlignment = ContentAlignment.BottomLeft;
            currentActionLabel.useGradient = false;
            shadowLabel2.antiAlias = false;
            shadowLabel2.autoSize = false;
            shadowLabel2.BackColor = Color.Transparent;
            shadowLabel2.drawShadow = true;
            shadowLabel2.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Bold, GraphicsUnit.Pixel, 0);
            shadowLabel2.gradientColor = SystemColors.ControlText;
            shadowLabel2.Location = new Point(16, 79);
            shadowLabel2.Margin = new Padding(4, 5, 4, 5);
            shadowLabel2.Name = "shadowLabel2";
            shadowLabel2.Size = new System.Drawing.Size(54, 13);
            shadowLabel2.TabIndex = 17;
            shadowLabel2.TabStop = false;
            shadowLabel2.text = "Pending:";
            shadowLabel2.textAlignment = ContentAlignment.TopLeft;
            shadowLabel2.useGradient = false;
            shadowLabel3.antiAlias = false;
            shadowLabel3.autoSize = false;
            shadowLabel3.BackColor = Color.Transparent;
            shadowLabel3.drawShadow = true;
            shadowLabel3.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Bold, GraphicsUnit.Pixel, 0);
            shadowLabel3.gradientColor = SystemColors.ControlText;
            shadowLabel3.Location = new Point(16, 61);
            shadowLabel3.Margin = new Padding(4, 5, 4, 5);
            shadowLabel3.Name = "shadowLabel3";
            shadowLabel3.Size = new System.Drawing.Size(66, 13);
            shadowLabel3.TabIndex = 16;
            shadowLabel3.TabStop = false;
            shadowLabel3.text = "Processed:";
            shadowLabel3.textAlignment = ContentAlignment.TopLeft;
            shadowLabel3.useGradient = false;
            fileSizeLabel.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            fileSizeLabel.antiAlias = false;
            fileSizeLabel.autoSize = false;
            fileSizeLabel.BackColor = Color.Transparent;
            fileSizeLabel.drawShadow = true;
            fileSizeLabel.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel, 0);
            fileSizeLabel.gradientColor = SystemColors.ControlText;
            fileSizeLabel.Location = new Point(347, 156);
            fileSizeLabel.Margin = new Padding(4, 5, 4, 5);
            fileSizeLabel.Name = "fileSizeLabel";
            fileSizeLabel.Size = new System.Drawing.Size(197, 15);
            fileSizeLabel.TabIndex = 18;
            fileSizeLabel.TabStop = false;
            fileSizeLabel.text = "";
            fileSizeLabel.textAlignment = ContentAlignment.TopRight;
            fileSizeLabel.useGradient = false;
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            Controls.Add(fileSizeLabel);
            Controls.Add(shadowLabel2);
            Controls.Add(shadowLabel3);
            Controls.Add(currentActionLabel);
            Controls.Add(filePercent);
            Controls.Add(totalPercent);
            Controls.Add(currentFileLabel);
            Controls.Add(titleLabel);
            Controls.Add(pendingLabel);
            Controls.Add(processedLabel);
            Controls.Add(fileProgressBar);
            Controls.Add(totalProgressBar);
            Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Point, 0);
            ForeColor = Color.FromArgb(116, 116, 116);
            Name = "ProgressPanel";
            Size = new System.Drawing.Size(563, 182);
            ResumeLayout(false);
        }

        /// <summary>
        /// InitializeComponent must run before the thread starts, because each pass reads the
        /// controls. As a background thread, it does not keep the process alive. If Start throws,
        /// the panel only refreshes through explicit updateDisplay calls.
        /// </summary>
        public ProgressPanel()
        {
            InitializeComponent();

            Thread t = new Thread(safeDisplayUpdate);
            t.IsBackground = true;
            try
            {
                t.Start();
            }
            catch (Exception)
            {
            }
        }

        private void safeDisplayUpdate()
        {
            // The loop ends once the panel is disposed. Any exception in one pass is discarded, so
            // polling goes on. No pass is made before the control's handle exists, as without it
            // the controls could not be reached through Invoke.
            while (!IsDisposed)
            {
                try
                {
                    // Sleeping before the handle check gives each pass a 200 ms delay, roughly
                    // five refreshes a second.
                    Thread.Sleep(200);
                    if (IsHandleCreated)
                    {
                        updateDisplay();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// A call from another thread is re-run on the UI thread through Invoke. If Invoke throws,
        /// the field keeps its previous value.
        /// </summary>
        public void setProgressObject(IBackupProgress backupProgress)
        {

            if (InvokeRequired)
            {
                try
                {
                    this.Invoke(new MethodInvoker(delegate { setProgressObject(backupProgress); }));
                }
                catch (Exception)
                {
                }
                return;
            }
            try
            {
                this._backupProgress = backupProgress;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unlike setProgressObject, this assigns the field on the caller's thread and refreshes at
        /// once.
        /// </summary>
        public void updateDisplay(IBackupProgress newProgress)
        {
            _backupProgress = newProgress;
            updateDisplay();
        }

        public void updateDisplay()
        {
            try
            {
                if (_backupProgress == null)
                {
                    return;
                }
                float totalPercent = _backupProgress.totalPercent;
                string miscAction = _backupProgress.miscAction;
                bool COMPLETE = _backupProgress.queueingComplete;
                long filesComplete = _backupProgress.filesComplete;
                // Any action starting with "verifying", in any case, forces the file bar full. For
                // example, "Verifying blocks" with a reported filePercent of 0.4 gives 1, shown as
                // "100.00%".
                float filePercent = (!(string.IsNullOrEmpty(miscAction)) && miscAction.StartsWith("verifying", StringComparison.OrdinalIgnoreCase)) ? 1 : _backupProgress.filePercent;
                float fileProgressBarAnimationSpeed = 2f;
                // An exact float comparison: only a completely full bar switches to the faster
                // animation of 10.
                if (filePercent == 1f)
                {
                    fileProgressBarAnimationSpeed = 10f;
                }
                // Until queueing completes, the overall total is not final. The title, the PINPONG
                // theme and the "calculating..." text all show that state.
                string titleLabelText = (COMPLETE) ? "Overall Progress" : "Calculating Progress";
                string processedLabelText = string.Format("{0:N0} ({1})", filesComplete, Converters.autoConvertBytes(_backupProgress.bytesStored));
                // Pending count is totalFiles minus filesComplete. For example, 1200 and 450 give
                // "750", and N0 adds group separators such as "12,345".
                string pendingLabelText = string.Format("{0:N0} ({1})", _backupProgress.totalFiles - filesComplete, Converters.autoConvertBytes(_backupProgress.realTimeTotalBytesPending));
                Controls.SkinV2.ProgressBar.ColorThemeType totalProgresColorTheme = (COMPLETE) ? RalraRex.Controls.SkinV2.ProgressBar.ColorThemeType.GHOST : RalraRex.Controls.SkinV2.ProgressBar.ColorThemeType.PINPONG;
                float totalProgressSubBarValue = _backupProgress.totalUploadPercent;
                // The percent format multiplies by 100, so the value is a fraction: 0.4567 becomes
                // "45.67%".
                string totalPercentText = (COMPLETE) ? string.Format("{0:0.00%}", totalPercent) : "calculating...";
                string filePercentText = string.Format("{0:0.00%}", filePercent);
                string fileSizeLabelText = "";
                // Without a current path, the empty string clears the size label.
                if (!string.IsNullOrEmpty(_backupProgress.currentFilePath))
                {
                    fileSizeLabelText = string.Format("{0} / {1}", Converters.autoConvertBytes(_backupProgress.currentFileBytesComplete), Converters.autoConvertBytes(_backupProgress.currentFileSize));
                }
                string currentFileLabelText = _backupProgress.currentFileName;
                string currentActionLabelText = miscAction;
                // Invoke blocks the polling thread until the UI has applied the values, so passes
                // cannot pile up.
                if (InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate { updateDisplay(totalPercent, filePercent, titleLabelText, processedLabelText, pendingLabelText, totalProgresColorTheme, totalPercentText, filePercentText, fileSizeLabelText, currentFileLabelText, currentActionLabelText, fileProgressBarAnimationSpeed, totalProgressSubBarValue); }));
                }
                else
                {
                    updateDisplay(totalPercent, filePercent, titleLabelText, processedLabelText, pendingLabelText, totalProgresColorTheme, totalPercentText, filePercentText, fileSizeLabelText, currentFileLabelText, currentActionLabelText, fileProgressBarAnimationSpeed, totalProgressSubBarValue);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Assigns the precomputed values to the controls and must run on the UI thread. Failures
        /// leave whichever controls were already set.
        /// </summary>
        public void updateDisplay(float totalPercent, float filePercent, string titleLabelText, string processedLabelText, string pendingLabelText, Controls.SkinV2.ProgressBar.ColorThemeType totalProgresColorTheme, string totalPercentLabelText, string filePercentLabelText, string fileSizeLabelText, string currentFileLabelText, string currentActionLabelText, float fileProgressBarAnimSpeed, float totalProgressBarSubBarValue)
        {
            try
            {
                totalProgressBar.value = totalPercent;
                fileProgressBar.value = filePercent;
                titleLabel.text = titleLabelText;
                processedLabel.text = processedLabelText;
                pendingLabel.text = pendingLabelText;
                totalProgressBar.colorThemeType = totalProgresColorTheme;
                // The parameter named totalPercent hides the label field, hence this.
                this.totalPercent.text = totalPercentLabelText;
                this.filePercent.text = filePercentLabelText;
                fileSizeLabel.text = fileSizeLabelText;
                currentFileLabel.text = currentFileLabelText;
                currentActionLabel.text = currentActionLabelText;
                fileProgressBar.ProgressAnimationSpeed = fileProgressBarAnimSpeed;
                totalProgressBar.subBarValue = totalProgressBarSubBarValue;
            }
            catch (Exception) { }
        }
    }
}
