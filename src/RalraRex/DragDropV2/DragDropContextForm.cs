/*
 * Hosts a drag-drop panel in a fixed-size dialog and marks the panel as started from a context
 * menu. The constructor puts the panel in its dropped view and wires both of the panel's
 * completion events to one handler. That handler moves onto the UI thread if needed and reveals
 * the Done button. ShowDialog(string[]) hands the given strings to the panel asynchronously before
 * showing the form modally. Closing, disposal and Done each ask the panel to cancel its async
 * work, and Done also disposes the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RalraRex.Controls.SkinV2;
using RalraRex.Panels;
using CyteRix.DragDropV2;
using System.Runtime.InteropServices;

namespace RalraRex.DragDropV2
{
	[ComVisible(false)]
    public partial class DragDropContextForm : Form
    {
        public DragDropContextForm(string windowTitle = "Instant Backup")
        {
            InitializeComponent();
            this.Disposed += new EventHandler(DragDropContextForm_Disposed);

            this.dragDropPanel1.fromContextMenu = true;
            this.dragDropPanel1.SingleHitDone += new EventHandler(this.dragDropPanel1_SingleHitDone);
            // Both the single-hit and the full-operation events share one handler, so whichever
            // fires first shows Done; a later call just sets Visible again.
            this.dragDropPanel1.DragDropOperationComplete += new EventHandler(this.dragDropPanel1_SingleHitDone);
            this.Text = windowTitle;
            this.Icon = DragDropResources.uploadArrow;
            this.ShowIcon = true;
            this.doneButton.icon = DragDropResources.tick;
            this.dragDropPanel1.titleLabel.text = "Instant Backup in Progress";
            this.dragDropPanel1.setView(RalraRex.Panels.Views.DROPPED);
        }

        private void DragDropContextForm_Disposed(object sender, EventArgs e)
        {
            try
            {
                // Cancel can run twice, once on closing and again on dispose, and any exception is
                // swallowed so it can't break disposal.
                this.dragDropPanel1.cancelAsync();
            }
            catch (Exception)
            {
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            try
            {
                this.dragDropPanel1.cancelAsync();
            }
            catch (Exception)
            {
            }
            base.OnClosing(e);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            StandardDrawingUtils.DrawStandardFormBackground(e.Graphics, this.ClientRectangle);
        }

        private void dragDropPanel1_SingleHitDone(object sender, EventArgs e)
        {
            MethodInvoker del = null;
            // The panel may raise its events from another thread. In that case the handler
            // re-enters itself on the UI thread through Invoke, which blocks until it finishes.
            // Any failure there, such as the form already being gone, is swallowed.
            if (this.InvokeRequired)
            {
                try
                {
                    if (del == null)
                    {
                        del = delegate() { this.dragDropPanel1_SingleHitDone(sender, e); };
                    }
                    this.Invoke(del);
                }
                catch (Exception)
                {
                    //swallow
                }
            }
            else
            {
                this.doneButton.Visible = true;
                this.Invalidate(true);
            }
        }
        private void doneButton_Click(object sender, EventArgs e)
        {
            this.dragDropPanel1.cancelAsync();
            this.Dispose();
        }

        public DialogResult ShowDialog(string[] args)
        {
            // The add starts before ShowDialog blocks, so the panel's work can finish and raise
            // its events while the dialog is open.
            this.dragDropPanel1.addToDropHolderAsync(args);
            return this.ShowDialog();
        }
        
    }
}
