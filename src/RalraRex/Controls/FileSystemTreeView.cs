/*
 * Shows a checkbox tree of the computer (the user's home folder, each local drive and the stored
 * network shares) and keeps each folder's check mark in a FileBrowserStatePersistence keyed by
 * folder path. populateAsync builds the tree on a background thread and uses Invoke for every
 * change to the live control. That thread then starts a second one to connect and add the network
 * shares, while the UI thread offers to add folders redirected to a server; whichever worker
 * finishes last hides the loading bar and label. A user check on a folder or on the root is
 * written to the store first, and refreshAllNodes then repaints every state from it;
 * _skipCheckEvents stops those programmatic changes from re-entering the check handlers. Share
 * credentials live in Settings.networkShareACL, which is saved in protected form whenever a share
 * is added through the dialog or removed.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.IO;
using RalraRex.Utilities;
using EvveLio.DataTransfer;
using System.Collections.Generic;
using System.Threading;
using RalraRex.Components;
using CyteRix;
using CyteRix.Models;
using CyteRix.NetworkAccess;
using RalraRex.Win32;
using RalraRex.Models;
using CheckState = RalraRex.Models.CheckState;

namespace RalraRex.Controls
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FileSystemTreeView : TreeView
    {
        private ImageList imageList;
        private ImageList stateImageList;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Set while code changes Checked or expands a node, so OnBeforeCheck and OnAfterCheck
        /// return early instead of writing the change back to the store.
        /// </summary>
        private bool _skipCheckEvents;
        /// <summary>
        /// Painted over the check box of each node listed in _intermediateNodes after every paint
        /// message.
        /// </summary>
        private Image _intermediateImage;
        /// <summary>
        /// Filled by OnDrawNode while the tree paints and cleared once WndProc has drawn the
        /// overlay, so it only holds nodes from the latest paint.
        /// </summary>
        private List<TreeNode> _intermediateNodes = new List<TreeNode>();
        private bool allowNetworkPaths = true;
        public ContextMenuStrip removeNetworkNodeContextMenu;
        private ToolStripMenuItem removeNetworkPathToolStripMenuItem;
        public ContextMenuStrip addNetworkNodeContectMenu;
        private ToolStripMenuItem addNetworkPathToolStripPathMenuItem;
        private RalraRex.Controls.SkinV2.ProgressBar progressBar;
        private Label label1;
        /// <summary>
        /// Must be set before populateAsync runs or a node is expanded, since both read check
        /// states from it for every folder node.
        /// </summary>
        private FileBrowserStatePersistence _statePersistance;

        public FileBrowserStatePersistence statePersistance
        {
            get { return _statePersistance; }
            set { _statePersistance = value; }
        }


        public FileSystemTreeView()
        {
            allowNetworkPaths = true;
            InitializeComponent();
            // Centres the bar on the control's current size; for example, a width of 400 and a bar
            // width of 150 give Left = 400 / 2 - 150 / 2 = 125.
            progressBar.Left = this.Width / 2 - progressBar.Width / 2;
            progressBar.Top = this.Height / 2 - progressBar.Height / 2;
            this.Controls.Add(progressBar);
            label1.Left = this.Width / 2 - label1.Width / 2;
            // Puts the label 4 pixels below the bar.
            label1.Top = progressBar.Top + progressBar.Height + 4;
            this.Controls.Add(label1);
            // Index 2 of stateImageList is the third state image set up in InitializeComponent, so
            // that order must not change.
            _intermediateImage = stateImageList.Images[2];
        }

        /// <summary>
        /// Rebuilds a folder node's children from disk on every expand, so the tree shows changes
        /// made since the last expand.
        /// </summary>
        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            _skipCheckEvents = true;
            if (e.Node.Tag is Folder)
            {
                // Clears the old children first so that genreteTreeView does not add a second copy
                // of each child.
                e.Node.Nodes.Clear();
                Folder dirNode = e.Node.Tag as Folder;
                dirNode.populate();
                dirNode.genreteTreeView(e.Node);

                // Each new child takes its stored state by path, so check marks survive the
                // rebuild even though the nodes are new objects.
                foreach (TreeNode dirTN in e.Node.Nodes)
                {
                    Folder folder = dirTN.Tag as Folder;
                    int state = (int)_statePersistance.getDirCheckState(folder.path);
                    assignState(dirTN, state);
                }
            }
            // The base call raises BeforeExpand while check events are still suppressed; the flag
            // is cleared only afterwards.
            base.OnBeforeExpand(e);
            _skipCheckEvents = false;
        }

        /// <summary>
        /// Returns at once; the tree fills in later on a low-priority background thread, and
        /// setting the bar value to 1 starts its progress animation while that runs.
        /// </summary>
        public void populateAsync()
        {
            try
            {
                Thread populateThread = new Thread(new ThreadStart(populate));
                populateThread.IsBackground = true;
                populateThread.Name = "populateThread";
                populateThread.Priority = ThreadPriority.BelowNormal;
                populateThread.Start();
                this.progressBar.value = 1;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Runs on a worker thread. It builds the whole tree in a detached root node, which raises
        /// no events and needs no Invoke, and only touches the live control through Invoke.
        /// </summary>
        private void populate()
        {
            this.Invoke(new MethodInvoker(delegate{this.Nodes.Clear();}));
            TreeNode rootNode = new TreeNode("Computer");
            rootNode.Expand();
            rootNode.ImageKey = rootNode.SelectedImageKey = "computer";
            // If no name comes back from UserDetails, the home node falls back to the Windows
            // logon name.
            string domainUser = UserDetails.getUsersName();
            if (String.IsNullOrEmpty(domainUser))
            {
                domainUser = Environment.UserName;
            }
            TreeNode userHomeFolderTN = new TreeNode(domainUser);
            userHomeFolderTN.ImageKey = userHomeFolderTN.SelectedImageKey = "userfolder";


            // The home folder is a Folder node of its own, next to the drives, even though it also
            // sits inside one of them.
            Folder userHomeFolder = new Folder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            userHomeFolderTN.Tag = userHomeFolder;
            userHomeFolder.populate();
            userHomeFolder.genreteTreeView(userHomeFolderTN);
           
            // The state cast to int is used as the state image index, and assignState marks the
            // node as Checked only when that index is 0.
            int state = (int)_statePersistance.getDirCheckState(userHomeFolder.path);
            assignState(userHomeFolderTN, state);
            rootNode.Nodes.Add(userHomeFolderTN);

            // A drive that throws, for example when its label cannot be read, is skipped by the
            // catch and left out of the tree, and the other drives still load.
            foreach (System.IO.DriveInfo drive in FileManager.getLocalDrives())
            {
                try
                {
                    Folder driveFolder = new Folder(drive.RootDirectory.FullName);
                    driveFolder.populate();
                    string driveName = drive.VolumeLabel;
                    if (String.IsNullOrEmpty(driveName))
                    {
                        driveName = "Local Disk";
                    }
                    // Strips backslashes from the root, so an unlabelled drive whose root is C:\
                    // shows as "Local Disk (C:)".
                    TreeNode drive_treeNode = new TreeNode(String.Format("{0} ({1})", driveName, drive.RootDirectory.FullName.Replace("\\", "")));
                    drive_treeNode.Tag = driveFolder;
                    state = (int)_statePersistance.getDirCheckState(driveFolder.path);
                    assignState(drive_treeNode, state);
                    drive_treeNode.ImageKey = drive_treeNode.SelectedImageKey = "disk";
                    // The drive whose root begins the user's home folder is the home disk.
                    if (userHomeFolder.path.StartsWith(driveFolder.path, StringComparison.OrdinalIgnoreCase))
                    {
                        drive_treeNode.ImageKey = drive_treeNode.SelectedImageKey = "homeDisk";
                    }
                    driveFolder.genreteTreeView(drive_treeNode);
                    rootNode.Nodes.Add(drive_treeNode);
                }
                catch (Exception) { }
            }

            try
            {
                // Adds a clone of the finished detached tree in one step on the UI thread, so the
                // control never shows a half-built tree.
                this.Invoke(new MethodInvoker(delegate { this.Nodes.Add((TreeNode)rootNode.Clone()); }));
            }
            catch (Exception) { }

            // With network paths on, the network thread hides the progress bar when it finishes.
            // Without them, this thread hides it here.
            if (allowNetworkPaths)
            {
                populateNetworkDrivesAsync();
                try
                {
                    // Runs on the UI thread, since it can show modal dialogs, while the network
                    // thread loads shares at the same time.
                    this.Invoke(new MethodInvoker(delegate { autoCheckRedirectedFolders(); }));
                }
                catch (Exception) { }
            }
            else
            {
                finishProgress();
            }
            try
            {
                // Nodes[0] is the cloned "Computer" root added above.
                this.Invoke(new MethodInvoker(delegate { Nodes[0].Expand(); }));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Speeds up the bar's animation, then after half a second hides both the bar and the
        /// label. It is called from worker threads because Thread.Sleep would block the UI thread.
        /// </summary>
        private void finishProgress()
        {
            try
            {
                this.Invoke(new MethodInvoker(delegate { this.progressBar.ProgressAnimationSpeed = 2; }));
                Thread.Sleep(500);
                this.Invoke(new MethodInvoker(delegate { this.progressBar.Visible = false; this.label1.Visible = false; }));
            }
            catch (Exception) { }
        }

        #region DesignerStuff

        /// <summary>
        /// The image keys set here are the ones populate and addNetworkPathToTreeView assign.
        /// OwnerDrawAll together with DrawDefault in OnDrawNode lets the control paint normally
        /// while OnDrawNode still sees each node.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileSystemTreeView));
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.stateImageList = new System.Windows.Forms.ImageList(this.components);
            this.removeNetworkNodeContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.removeNetworkPathToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addNetworkNodeContectMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addNetworkPathToolStripPathMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.progressBar = new RalraRex.Controls.SkinV2.ProgressBar();
            this.removeNetworkNodeContextMenu.SuspendLayout();
            this.addNetworkNodeContectMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "folder");
            this.imageList.Images.SetKeyName(1, "disk");
            this.imageList.Images.SetKeyName(2, "computer");
            this.imageList.Images.SetKeyName(3, "homedisk");
            this.imageList.Images.SetKeyName(4, "userfolder");
            this.imageList.Images.SetKeyName(5, "network_drive");
            // 
            // stateImageList
            // 
            this.stateImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("stateImageList.ImageStream")));
            this.stateImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.stateImageList.Images.SetKeyName(0, "Unchecked");
            this.stateImageList.Images.SetKeyName(1, "Checked");
            this.stateImageList.Images.SetKeyName(2, "Intermediate");
            // 
            // removeNetworkNodeContextMenu
            // 
            this.removeNetworkNodeContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.removeNetworkPathToolStripMenuItem});
            this.removeNetworkNodeContextMenu.Name = "removeNetworkNodeContextMenu";
            this.removeNetworkNodeContextMenu.Size = new System.Drawing.Size(193, 26);
            // 
            // removeNetworkPathToolStripMenuItem
            // 
            this.removeNetworkPathToolStripMenuItem.Image = global::CyteRix.Properties.Resources.cross;
            this.removeNetworkPathToolStripMenuItem.Name = "removeNetworkPathToolStripMenuItem";
            this.removeNetworkPathToolStripMenuItem.Size = new System.Drawing.Size(192, 22);
            this.removeNetworkPathToolStripMenuItem.Text = "Remove Network Path";
            this.removeNetworkPathToolStripMenuItem.Click += new System.EventHandler(this.removeNetworkPathToolStripMenuItem_Click);
            // 
            // addNetworkNodeContectMenu
            // 
            this.addNetworkNodeContectMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addNetworkPathToolStripPathMenuItem});
            this.addNetworkNodeContectMenu.Name = "removeNetworkNodeContextMenu";
            this.addNetworkNodeContectMenu.Size = new System.Drawing.Size(172, 26);
            // 
            // addNetworkPathToolStripPathMenuItem
            // 
            this.addNetworkPathToolStripPathMenuItem.Image = global::CyteRix.Properties.Resources.network_drive;
            this.addNetworkPathToolStripPathMenuItem.Name = "addNetworkPathToolStripPathMenuItem";
            this.addNetworkPathToolStripPathMenuItem.Size = new System.Drawing.Size(171, 22);
            this.addNetworkPathToolStripPathMenuItem.Text = "Add Network Path";
            this.addNetworkPathToolStripPathMenuItem.Click += new System.EventHandler(this.addNetworkPathToolStripPathMenuItem_Click);
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(150, 60);
            this.label1.TabIndex = 0;
            this.label1.Text = "Loading...";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // progressBar
            // 
            this.progressBar.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.progressBar.AnimatePattern = true;
            this.progressBar.AnimateProgress = true;
            this.progressBar.BackColor = System.Drawing.Color.Transparent;
            this.progressBar.colorThemeType = RalraRex.Controls.SkinV2.ProgressBar.ColorThemeType.BLUE;
            this.progressBar.Location = new System.Drawing.Point(0, 0);
            this.progressBar.Margin = new System.Windows.Forms.Padding(20, 3, 0, 3);
            this.progressBar.Name = "progressBar";
            this.progressBar.PatternAnimationSpeed = 0.4F;
            this.progressBar.ProgressAnimationSpeed = 0.01F;
            this.progressBar.Size = new System.Drawing.Size(150, 20);
            this.progressBar.TabIndex = 0;
            this.progressBar.value = 0F;
            // 
            // FileSystemTreeView
            // 
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.CausesValidation = false;
            this.CheckBoxes = true;
            this.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
            this.FullRowSelect = true;
            this.HideSelection = false;
            this.ImageKey = "folder";
            this.ImageList = this.imageList;
            this.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.Indent = 19;
            this.LineColor = System.Drawing.Color.Black;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.SelectedImageIndex = 0;
            this.StateImageList = this.stateImageList;
            this.removeNetworkNodeContextMenu.ResumeLayout(false);
            this.addNetworkNodeContectMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #region TickBox code
        /// <summary>
        /// Returning without calling the base only skips raising BeforeCheck to subscribers. It
        /// does not cancel the change, because e.Cancel is left unset.
        /// </summary>
        protected override void OnBeforeCheck(TreeViewCancelEventArgs e)
        {
            if (_skipCheckEvents)
            {
                return;
            }
            // Skips the event when the node's Checked flag already matches what its state image
            // implies, where image 0 means checked.
            if ((e.Node.StateImageIndex == 0) == e.Node.Checked)
            {
                return;
            }
            base.OnBeforeCheck(e);
        }

        /// <summary>
        /// Writes the user's change to the store and then redraws every node from the store, so any
        /// state the store derives for parents or children shows at once.
        /// </summary>
        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            try
            {
                if (_skipCheckEvents)
                {
                    return;
                }

                // Set before the writes so that the Checked changes made by refreshAllNodes do not
                // call back into this method.
                _skipCheckEvents = true;

                // The root has no Folder tag, so checking it sets the stored state of each
                // top-level folder, network shares included.
                if (e.Node.Text == "Computer")
                {
                    foreach (TreeNode subNode in e.Node.Nodes)
                    {
                        try
                        {
                            Folder folder = subNode.Tag as Folder;
                            _statePersistance.setDirCheckState(folder.path, e.Node.Checked);
                        }
                        catch (Exception) { }
                    }
                }

                if (e.Node.Tag is Folder)
                {
                    Folder folder = e.Node.Tag as Folder;
                    _statePersistance.setDirCheckState(folder.path, e.Node.Checked);
                }

                base.OnAfterCheck(e);
                // Re-reads every loaded folder state and recomputes the root's mixed state.
                refreshAllNodes();

                _statePersistance.printDebugData();
                _skipCheckEvents = false;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Two passes: every loaded folder node takes its stored state, then the root's state is
        /// worked out from its direct folder children.
        /// </summary>
        public void refreshAllNodes()
        {
            if (Nodes.Count <= 0)
            {
                return;
            }
            refreshNodeStates(Nodes[0]);
            // Stays UNCHECKED when the root has no folder children.
            CheckState compState = CheckState.UNCHECKED;
            bool checkedFirst = false;
            foreach (TreeNode subNode in Nodes[0].Nodes)
            {
                if (subNode.Tag is Folder)
                {
                    Folder folder = subNode.Tag as Folder;
                    CheckState compareState = _statePersistance.getDirCheckState(folder.path);
                    // The first folder child sets the state the others are compared with.
                    if (!checkedFirst)
                    {
                        compState = compareState;
                        checkedFirst = true;
                        continue;
                    }
                    // Any later child that differs from a CHECKED or UNCHECKED first child makes
                    // the root INTERMEDIATE; for example, CHECKED, CHECKED, UNCHECKED gives
                    // INTERMEDIATE. If the first child is itself INTERMEDIATE, the root stays
                    // INTERMEDIATE.
                    if (compState == CheckState.CHECKED && compareState != CheckState.CHECKED
                        || compState == CheckState.UNCHECKED && compareState != CheckState.UNCHECKED)
                    {
                        compState = CheckState.INTERMEDIATE;
                        break;
                    }
                }
            }
            assignState(Nodes[0], (int)compState);
            return;
        }

        /// <summary>
        /// Recurses only through nodes tagged with a Folder, so it covers every loaded folder below
        /// treeNode but not the node passed in.
        /// </summary>
        private void refreshNodeStates(TreeNode treeNode)
        {
            foreach (TreeNode subTN in treeNode.Nodes)
            {
                if (subTN.Tag is Folder)
                {
                    Folder folder = subTN.Tag as Folder;
                    CheckState state = _statePersistance.getDirCheckState(folder.path);
                    assignState(subTN, (int)_statePersistance.getDirCheckState(folder.path));
                    refreshNodeStates(subTN);
                }
            }
        }

        /// <summary>
        /// A node's Checked flag is true only when state is 0. Check events are suppressed while
        /// Checked is set, so loading a stored state never writes back to the store through
        /// OnAfterCheck. The box is repainted by hand only when the image index changed but Checked
        /// did not, because setting Checked already repaints. The loader threads assign states to
        /// nodes not yet in the tree, which raise no check events, so they leave the flag alone.
        /// </summary>
        private void assignState(TreeNode tn, int state)
        {
            bool inTree = (tn.TreeView != null);
            if (inTree)
            {
                _skipCheckEvents = true;
            }

            bool check = (state == 0);
            // The image index is only written when it changes, and the result is kept to decide
            // whether to repaint by hand.
            bool invalidate = (tn.StateImageIndex != state);
            if (invalidate)
            {
                tn.StateImageIndex = state;
            }
            if (tn.Checked != check)
            {
                tn.Checked = check;
            }
            else if (invalidate)
            {
                // Invalidates just the check box area worked out by GetCheckRect, not the whole
                // control.
                Invalidate(GetCheckRect(tn));
            }
            if (inTree)
            {
                _skipCheckEvents = false;
            }
        }

        /// <summary>
        /// Works out the check box's position from the node's text bounds: 16 pixels to the left of
        /// the text without an ImageList, 35 with one. For example, bounds at X = 100 with images
        /// give a 16x16 box at X = 65.
        /// </summary>
        private Rectangle GetCheckRect(TreeNode tn)
        {
            Rectangle r = tn.Bounds;
            Point p = r.Location;
            p.X -= ImageList == null ? 16 : 35;
            return new Rectangle(p.X, p.Y, 16, 16);
        }

        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            // Nodes showing state image 1 are queued so that WndProc paints _intermediateImage
            // over their box after the native paint.
            if (e.Node.StateImageIndex == 1)
            {
                _intermediateNodes.Add(e.Node);
            }
            e.DrawDefault = true;
            base.OnDrawNode(e);
        }

        /// <summary>
        /// Every step is wrapped in try/catch, so a failed hit test or overlay draw never stops the
        /// message from reaching the base control or ends the loop.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                // Eats this message when it lands on a node's state image, so the base control
                // never handles it there.
                if (m.Msg == 0x0203)
                {
                    try
                    {
                        // Point(int) splits LParam into X from the low word and Y from the high
                        // word.
                        TreeViewHitTestInfo hti = this.HitTest(new Point((int)m.LParam));
                        if (hti != null && hti.Location == TreeViewHitTestLocations.StateImage)
                        {
                            m.Result = IntPtr.Zero;
                            return;
                        }
                    }
                    catch (Exception) { }
                }
                else if (m.Msg == 0x0204)
                {
                    try
                    {
                        // Selects the node under the pointer before the base handles the message,
                        // so the context menu handlers act on that node through SelectedNode.
                        TreeViewHitTestInfo hti = this.HitTest(new Point((int)m.LParam));
                        if (hti != null)
                        {
                            SelectedNode = hti.Node;
                        }
                    }
                    catch (Exception) { }
                }
                base.WndProc(ref m);
                // Drawn after base.WndProc so the overlay sits on top of what the native control
                // just painted.
                if (m.Msg == 0xF) // WM_PAINT
                {
                    try
                    {
                        using (Graphics g = this.CreateGraphics())
                        {
                            foreach (TreeNode tn in _intermediateNodes)
                            {
                                g.DrawImage(_intermediateImage, GetCheckRect(tn).Location);
                            }
                        }
                        // Cleared so the next paint only overlays the nodes that OnDrawNode queues
                        // again.
                        _intermediateNodes.Clear();
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
        }
        #endregion

        #region NetworkNode_Handling

        private void populateNetworkDrivesAsync()
        {
            try
            {
                Thread populateNetworkDrivesThread = new Thread(new ThreadStart(populateNetworkDrives));
                populateNetworkDrivesThread.IsBackground = true;
                populateNetworkDrivesThread.Name = "populateNetworkDrivesThread";
                populateNetworkDrivesThread.Start();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Runs on its own worker thread. It tries to connect every stored share before adding any
        /// node, then gives the root its "Add Network Path" menu and hides the progress bar.
        /// </summary>
        private void populateNetworkDrives()
        {
            this.Invoke(new MethodInvoker(delegate { this.label1.Text = "Loading network shares..."; }));
            // Changes the loading text on the UI thread, then connects the shares from this
            // thread.
            Settings.networkShareACL.tryConnectAll();

            try
            {
                foreach (NetworkShareCredential networkCred in Settings.networkShareACL)
                {
                    addNetworkPathToTreeView(networkCred);
                }
            }
            catch (Exception) { }
            try
            {
                // The add menu is attached only after all shares are loaded, so it cannot be used
                // while this thread is still adding nodes.
                this.Invoke(new MethodInvoker(delegate { this.Nodes[0].ContextMenuStrip = this.addNetworkNodeContectMenu; }));
            }
            catch (Exception) { }
            finishProgress();
        }

        /// <summary>
        /// Builds the share's subtree off the tree, takes its stored state, removes any node
        /// already shown for the same path, then adds a clone under the root on the UI thread. Any
        /// exception drops just this share.
        /// </summary>
        private void addNetworkPathToTreeView(NetworkShareCredential networkCred)
        {
            try
            {
                Folder folder = new Folder(networkCred.sharePath);
                folder.populate();
                TreeNode netTN = new TreeNode(folder.path);
                netTN.ImageKey = "network_drive";
                netTN.SelectedImageKey = "network_drive";
                netTN.Tag = folder;
                netTN.ContextMenuStrip = removeNetworkNodeContextMenu;
                folder.genreteTreeView(netTN);
                assignState(netTN, (int)_statePersistance.getDirCheckState(folder.path));
                // This also removes the matching entry from Settings.networkShareACL and saves the
                // list.
                removeNetworkNodes(folder.path);
                this.Invoke(new MethodInvoker(delegate { this.Nodes[0].Nodes.Add((TreeNode)netTN.Clone()); }));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Only acts when the dialog returns OK. The old node and credential for the same path are
        /// removed first, so the list ends with a single entry for that path.
        /// </summary>
        private void showAddNetworkPathDialog(string sharePath = "", string username = "", string domain = "")
        {
            using (AddSharePathDialog aspd = new AddSharePathDialog(sharePath, username, domain))
            {
                aspd.ShowDialog();
                if (aspd.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    NetworkShareCredential sc = aspd.NetworkShareCredential;
                    removeNetworkNodes(sc.sharePath);
                    addNetworkPathToTreeView(sc);
                    Settings.networkShareACL.Add(sc);
                    // Saves the whole list, protected with the computer identity, under the NAL
                    // key.
                    Settings.SetValue(Settings.SettingKey.NAL, Settings.networkShareACL.protect(Settings.cachedSettings.ComputerIdentity));
                }
            }
        }

        /// <summary>
        /// With no argument, removes every top-level node whose text starts with \\; otherwise
        /// removes only the one whose text matches the given path, ignoring case. Each match is
        /// also taken out of Settings.networkShareACL before the list is saved.
        /// </summary>
        private void removeNetworkNodes(string networkPathToRemove = "")
        {
            List<int> nodeRemoveIndexes = new List<int>();
            for (int i = 0; i < this.Nodes[0].Nodes.Count; i++)
            {
                String nText = "";
                try
                {
                    // Reads each node's text through Invoke, because this can run on a worker
                    // thread.
                    this.Invoke(new MethodInvoker(delegate { nText = Nodes[0].Nodes[i].Text; }));
                }
                catch (Exception) { }
                if (nText.StartsWith(@"\\"))
                {
                    if (String.IsNullOrEmpty(networkPathToRemove))
                    {
                        nodeRemoveIndexes.Add(i);
                    }
                    else if (nText.ToLower() == networkPathToRemove.ToLower())
                    {
                        nodeRemoveIndexes.Add(i);
                    }
                }
            }
            // Removes from the highest index down, so earlier removals do not shift the indexes
            // still to be removed.
            nodeRemoveIndexes.Reverse();
            foreach (int removeIndex in nodeRemoveIndexes)
            {
                try
                {
                    // Removes the credential by the node's text, so a node's text must equal its
                    // share path.
                    Settings.networkShareACL.Remove(this.Nodes[0].Nodes[removeIndex].Text);
                    this.Invoke(new MethodInvoker(delegate { this.Nodes[0].Nodes[removeIndex].Remove(); }));
                }
                catch (Exception) { }
            }
            // Saves even when nothing matched.
            Settings.SetValue(Settings.SettingKey.NAL, Settings.networkShareACL.protect(Settings.cachedSettings.ComputerIdentity));
        }
        #endregion

        #region Auto Select Redirected Folders
        /// <summary>
        /// Looks at the Desktop, Documents, Music and Pictures folders. For each one redirected to
        /// a server whose parent is not already covered by the share list, it offers to add that
        /// parent as a network path.
        /// </summary>
        private void autoCheckRedirectedFolders()
        {
            // A stored setting turns off both the detection and the prompt.
            if (Settings.cachedSettings.SuppressShowAutoDetectedRedirectPrompt)
            {
                return;
            }

            Dictionary<string, string> pathsToCheck = new Dictionary<string, string>();
            pathsToCheck["Desktop"] = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            pathsToCheck["MyDocuments"] = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            pathsToCheck["MyMusic"] = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            pathsToCheck["MyPictures"] = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

            Dictionary<string, string> pathsToAdd = new Dictionary<string, string>();
            foreach (string key in pathsToCheck.Keys)
            {
                // The parent folder is used, so folders redirected side by side under one server
                // folder are covered by a single share.
                if (SystemInfo.folderIsRedirectedToServer(pathsToCheck[key]) && !Settings.networkShareACL.ContainsOrSubContains(Directory.GetParent(pathsToCheck[key]).FullName))
                {
                    pathsToAdd.Add(key, Directory.GetParent(pathsToCheck[key]).FullName);
                }
            }

            if (pathsToAdd.Count > 0 && !Settings.cachedSettings.SuppressShowAutoDetectedRedirectPrompt)
            {
                using (FoundRedirectedFolderDialog frdlg = new FoundRedirectedFolderDialog(pathsToAdd))
                {
                    if (frdlg.ShowDialog() == System.Windows.Forms.DialogResult.Yes)
                    {
                        // Removes duplicates, so if Desktop and Documents have the same parent,
                        // only one add dialog opens.
                        List<string> uniquePaths = new List<string>();
                        foreach (string path in pathsToAdd.Values)
                        {
                            if (!uniquePaths.Contains(path))
                            {
                                uniquePaths.Add(path);
                            }
                        }
                        foreach (string uniquePath in uniquePaths)
                        {
                            // Opens one add dialog per parent path, with the path filled in and no
                            // user name or domain.
                            showAddNetworkPathDialog(uniquePath, "", "");
                        }
                    }
                }
            }
        }
        #endregion


        #region EventHandlers
        private void addNetworkPathToolStripPathMenuItem_Click(object sender, EventArgs e)
        {
            if (allowNetworkPaths)
            {
                showAddNetworkPathDialog();
            }
        }

        /// <summary>
        /// SelectedNode is the node that was right-clicked, because WndProc selects it before the
        /// menu opens. Only nodes whose text starts with \\ can be removed.
        /// </summary>
        private void removeNetworkPathToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (allowNetworkPaths)
            {
                try
                {
                    if (SelectedNode.Text.StartsWith(@"\\"))
                    {
                        TreeNode contextNode = SelectedNode;
                        string networkPath = contextNode.Text;
                        removeNetworkNodes(networkPath);
                    }
                }
                catch (Exception) { }
            }
        }
        #endregion
    }
}
