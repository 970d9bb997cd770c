using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using EvveLio.Request.RequestObjects;
using RalraRex.Components;
using RalraRex.Controls;
using RalraRex.Controls.SkinV2;
using RalraRex.DatabaseV2;
using RalraRex.InterApp;
using RalraRex.InterApp.Remoting.ClientServer;
using RalraRex.InterApp.Remoting.RemotedObjects;
using RalraRex.Models;
using RalraRex.Panels;
using RalraRex.Scheduling;
using RalraRex.Utilities;

namespace RalraRex
{
    /// <summary>
    /// The main window (APP): the backup selection with the service's progress and commands, the
    /// restore list, the schedule day selectors and a status line of what the service signals.
    /// The service's events call the public handlers below through IPC, off the UI thread.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class MainWindow : Form
    {
        /// <summary>
        /// Read once here, then written back on every tick change.
        /// </summary>
        private FileBrowserStatePersistence selection = StatePersistence.getStatePersistence();
        private FileSystemTreeView tree = new FileSystemTreeView();
        private FileListView fileList = new FileListView();
        private ProgressPanel progressPanel = new ProgressPanel();
        private DragDropPanel dropPanel = new DragDropPanel();
        private RestoreFileListView restoreList = new RestoreFileListView();
        private DayOfWeekSelector weekDays = new DayOfWeekSelector();
        private DayOfMonthSelector monthDays = new DayOfMonthSelector();
        private FastSplitContainer split = new FastSplitContainer();
        private TabControl tabs = new TabControl();
        private Label status = new Label();
        private string notice = "";

        public MainWindow()
        {
            Text = "RalraRex Online Backup";
            ClientSize = new System.Drawing.Size(860, 620);

            // Tree and file list share one selection object, so ticks in either change the same
            // state.
            tree.statePersistance = fileList.statePersistance = selection;
            // Mono's OwnerDrawAll draws no boxes, icons or lines, and its default text drawing
            // leaves out the selection's background.
            tree.DrawMode = TreeViewDrawMode.OwnerDrawText;
            tree.DrawNode += (s, e) => { if ((e.State & TreeNodeStates.Selected) != 0) e.Graphics.FillRectangle(System.Drawing.SystemBrushes.Highlight, e.Bounds); };
            tree.AfterSelect += (s, e) => showFiles(e.Node);
            // The selection is saved on every tick. The file list is refilled so it shows the new
            // ticks.
            tree.AfterCheck += (s, e) => { StatePersistence.setStatePersistence(selection); showFiles(tree.SelectedNode); };
            fileList.ItemChecked += (s, e) => StatePersistence.setStatePersistence(selection);
            fileList.Dock = DockStyle.Fill;
            split.Dock = DockStyle.Fill;
            split.Panel1.Controls.Add(tree);
            split.Panel2.Controls.Add(fileList);
            progressPanel.Dock = DockStyle.Bottom;
            // Backup Now saves the selection before sending the command, so the run starts from
            // what is ticked on screen. Commands are sent asynchronously, so the window does not
            // wait on the service.
            FlowLayoutPanel backupButtons = buttonRow(
                button("Backup Now", delegate { StatePersistence.setStatePersistence(selection); SafeClientCommands.runSafeCommandAsync(SafeClientCommands.COMMAND.START_BACKUP); }),
                button("Pause", delegate { SafeClientCommands.runSafeCommandAsync(SafeClientCommands.COMMAND.PAUSE_BACKUP); }),
                button("Resume", delegate { SafeClientCommands.runSafeCommandAsync(SafeClientCommands.COMMAND.RESUME_BACKUP); }),
                button("Stop", delegate { SafeClientCommands.runSafeCommandAsync(SafeClientCommands.COMMAND.STOP_BACKUP); }));
            // Order matters for docking: the last control docks first. The buttons take the bottom
            // edge, the progress panel sits above them, and split fills the rest.
            addTab("Backup", split, progressPanel, backupButtons);

            dropPanel.fromContextMenu = false;
            // Without AllowDrop the drag events below never fire.
            dropPanel.AllowDrop = true;
            dropPanel.DragDrop += dropPanel.DragDropPanel_DragDrop;
            dropPanel.DragEnter += dropPanel.DragDropPanel_DragEnter;
            dropPanel.DragLeave += dropPanel.DragDropPanel_DragLeave;
            dropPanel.Dock = DockStyle.Fill;
            addTab("Instant Backup", dropPanel);

            // The restore list has its own selection object, so its ticks never touch the backup
            // selection.
            restoreList.statePersistance = new FileBrowserStatePersistence();
            restoreList.Dock = DockStyle.Fill;
            addTab("Restore", restoreList, buttonRow(button("Restore", delegate
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        // Runs on the UI thread until every download has finished.
                        restore(dialog.SelectedPath);
                    }
                }
            })));

            // The selector's labels are 13 px high: a larger font draws no text in them, and Mono's
            // LinkLabel draws right-aligned text only in part, so they are left-aligned here.
            weekDays.Font = new System.Drawing.Font(Font.FontFamily, 7F);
            foreach (Control label in weekDays.Controls) if (label is LinkLabel) ((LinkLabel)label).TextAlign = System.Drawing.ContentAlignment.TopLeft;
            // The stored states are applied before ChangesMade is subscribed, so loading them does
            // not write them back.
            weekDays.setFromStringState(Settings.GetSetting(Settings.SettingKey.WeekDaySelectionState).value);
            monthDays.setFromStateString(Settings.GetSetting(Settings.SettingKey.MonthDaySelectionState).value);
            // Every change is saved at once.
            weekDays.ChangesMade += (s, e) => Settings.SetValue(Settings.SettingKey.WeekDaySelectionState, weekDays.getStateString());
            monthDays.ChangesMade += (s, e) => Settings.SetValue(Settings.SettingKey.MonthDaySelectionState, monthDays.getStateString());
            FlowLayoutPanel schedule = new FlowLayoutPanel { Dock = DockStyle.Fill };
            schedule.Controls.AddRange(new Control[] { weekDays, monthDays });
            addTab("Schedule", schedule);

            tabs.Dock = DockStyle.Fill;
            // The list is matched by tab text, so the reload depends on the tab keeping the name
            // "Restore". The list is fetched again from the server each time the tab is selected.
            tabs.SelectedIndexChanged += (s, e) => { if (tabs.SelectedTab.Text == "Restore") loadRestoreListAsync(); };
            status.Dock = DockStyle.Bottom;
            status.Height = 22;
            // tabs is added before status, so status docks first along the bottom and tabs fills
            // the rest.
            Controls.Add(tabs);
            Controls.Add(status);
        }

        private void addTab(string text, params Control[] controls)
        {
            TabPage page = new TabPage(text);
            page.Controls.AddRange(controls);
            tabs.TabPages.Add(page);
        }

        private static FlowLayoutPanel buttonRow(params Control[] buttons)
        {
            FlowLayoutPanel row = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40 };
            row.Controls.AddRange(buttons);
            return row;
        }

        private static RalraRex.Controls.SkinV2.Button button(string text, EventHandler click)
        {
            RalraRex.Controls.SkinV2.Button b = new RalraRex.Controls.SkinV2.Button { text = text, Size = new System.Drawing.Size(120, 32) };
            b.Click += click;
            return b;
        }

        /// <summary>
        /// The tree fills in on its own thread; the service is started when none answers, and the
        /// IPC handlers are added on every (re)connect.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The licence and usage the Instant Backup tab's backup run checks.
            Settings.Import(Settings.ImportFlags.DEVICE_LICENCE | Settings.ImportFlags.DEVICE_USAGE);
            tree.populateAsync();
            // Set in OnLoad, once the split has its docked width; a distance beyond that width
            // throws.
            split.SplitterDistance = 320;
            // Shows the backup state at once, before any service event arrives.
            setStatus("");
            SingleInstanceClients.initAllClients();
            // Clients stopped by an earlier window of this process poll again.
            SingleInstanceClients.commands.abort = SingleInstanceClients.backupProgress.abort = false;
            // Added before connectClients, so a connection made at once is not missed.
            SingleInstanceClients.commands.Connected += onCommandsConnected;
            SingleInstanceClients.backupProgress.Connected += onProgressConnected;
            SingleInstanceClients.connectClients();
            // Starting the service can wait up to 30 s, so it runs off the UI thread.
            ThreadPool.QueueUserWorkItem(delegate
            {
                ServiceStarter.startService(true);
                // A client already connected by an earlier window does not raise Connected again.
                try { onCommandsConnected(null, null); onProgressConnected(null, null); } catch (Exception) { }
            });
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The client objects are shared and outlive this window. The handlers are removed
            // first so a later connect does not call into a closed form.
            SingleInstanceClients.commands.Connected -= onCommandsConnected;
            SingleInstanceClients.backupProgress.Connected -= onProgressConnected;
            SingleInstanceClients.stopAllClients();
            dropPanel.cancelAsync();
            base.OnFormClosed(e);
        }

        private void showFiles(TreeNode node)
        {
            // Cleared first, so a folder that cannot be read shows empty rather than the previous
            // folder's files.
            fileList.clearList();
            Folder folder = node == null ? null : node.Tag as Folder;
            if (folder != null)
            {
                try
                {
                    // An unreadable or vanished folder leaves the list empty, and the error is
                    // swallowed.
                    foreach (FileInfo file in new DirectoryInfo(folder.path).GetFiles())
                    {
                        fileList.Add(new FileListViewItem(file));
                    }
                }
                catch (Exception) { }
            }
            fileList.refreshList();
        }

        #region Restore
        private void loadRestoreListAsync()
        {
            // Server calls run on a pool thread; the list is filled on the UI thread through
            // BeginInvoke.
            ThreadPool.QueueUserWorkItem(delegate
            {
                List<RestoreFileListViewItem> items = new List<RestoreFileListViewItem>();
                try
                {
                    using (ALTANIXClient client = new ALTANIXClient())
                    {
                        string root = client.rootResourceId;
                        // Maps each folder id to its path below the root, with the root mapped to
                        // an empty path. Docs under the root, then Work under Docs, gives
                        // "Docs\Work".
                        Dictionary<string, string> paths = new Dictionary<string, string> { { root, "" } };
                        foreach (FolderDetail folder in client.getFoldersRecursive(root, false))
                        {
                            string parent;
                            // A folder is kept only when it is active and its parent is already
                            // mapped. So a parent must come before its children in the listing,
                            // and an inactive folder drops its whole subtree.
                            if (folder.state == ResourceStatus.active && paths.TryGetValue(folder.parent_resource, out parent))
                            {
                                paths[folder.resource_id] = parent == "" ? folder.folder_name : parent + "\\" + folder.folder_name;
                            }
                        }
                        foreach (KeyValuePair<string, string> folder in paths)
                        {
                            // Only deleted files inside kept folders are listed.
                            foreach (FileDetail file in client.getFileList(folder.Key, ResourceStatus.deleted))
                            {
                                // A.txt in "Docs\Work" is shown as "Docs\Work\a.txt"; at the root
                                // it is just "a.txt".
                                items.Add(new RestoreFileListViewItem(file, folder.Value == "" ? file.filename : folder.Value + "\\" + file.filename));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On failure, the items gathered so far are still shown.
                    Logger.logException(ex, Logger.LogFile.APPLICATION);
                }
                try
                {
                    // BeginInvoke throws once the window's handle is gone, which is ignored.
                    BeginInvoke(new MethodInvoker(delegate
                    {
                        // The whole list is replaced at once on the UI thread.
                        restoreList.clearList();
                        foreach (RestoreFileListViewItem item in items)
                        {
                            restoreList.Add(item);
                        }
                        restoreList.refreshList();
                    }));
                }
                catch (Exception) { }
            });
        }

        /// <summary>
        /// Downloads the ticked files into the folder, by file name; returns how many arrived.
        /// </summary>
        public int restore(string folder)
        {
            int restored = 0;
            using (ALTANIXClient client = new ALTANIXClient())
            {
                foreach (RestoreFileListViewItem item in restoreList.listViewItemCollection)
                {
                    try
                    {
                        // Checked is tested first, so unticked items cost no server call. Folder
                        // structure is not kept: every file lands directly in the chosen folder.
                        if (item.Checked && client.downloadResource(item.rFile.resource_id, Path.Combine(folder, item.rFile.filename), item.rFile.checksum))
                        {
                            restored++;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed file is logged and the remaining files are still downloaded.
                        Logger.logException(ex, Logger.LogFile.APPLICATION);
                    }
                }
            }
            setStatus(restored + " file(s) restored to " + folder);
            return restored;
        }
        #endregion

        #region Service events (called through IPC)
        public void onCommandsConnected(object sender, EventArgs e)
        {
            // Runs on every connect, including from the pool thread in OnLoad, and is called
            // through IPC.
            RemoteCommands c = (RemoteCommands)SingleInstanceClients.commands.remoteObject.remotedObject;
            c.BackupStateChanged.addHandler(onBackupStateChanged);
            c.LicenseError.addHandler(onLicenseError);
            c.AuthException.addHandler(onAuthException);
            c.BackupComplete.addHandler(onBackupComplete);
            c.FileTooLarge.addHandler(onFileTooLarge);
            c.SpaceIncreased.addHandler(onSpaceIncreased);
            c.UpgradedFromTrial.addHandler(onUpgradedFromTrial);
            c.ApplicationUpdated.addHandler(onApplicationUpdated);
            // Refreshes the state reading with the current notice.
            setStatus(notice);
        }

        public void onProgressConnected(object sender, EventArgs e)
        {
            RemoteBackupProgress p = (RemoteBackupProgress)SingleInstanceClients.backupProgress.remoteObject.remotedObject;
            progressPanel.setProgressObject(p);
        }

        /// <summary>
        /// Keeps the last notice and refreshes only the state.
        /// </summary>
        public void onBackupStateChanged(object sender, EventArgs e) { setStatus(notice); }
        public void onLicenseError(object sender, EventArgs e) { setStatus("Backups need a valid licence: the trial has ended or the space is used up."); }
        public void onAuthException(object sender, EventArgs e) { setStatus("The server refused this device's sign-in."); }
        /// <summary>
        /// e is null when the event comes without details, and then only the plain message shows.
        /// </summary>
        public void onBackupComplete(object sender, BackupCompleteArgs e) { setStatus(e == null ? "Backup complete." : string.Format("Backup complete: {0} added, {1} updated.", e.filesAdded, e.filesUpdated)); }
        public void onFileTooLarge(object sender, FileTooLargeEventArgs e) { setStatus("File too large to back up: " + e.file); }
        public void onSpaceIncreased(object sender, SpaceIncreasedEventArgs e) { setStatus("Space increased to " + Converters.autoConvertBytes(e.newSpace) + "."); }
        public void onUpgradedFromTrial(object sender, EventArgs e) { setStatus("Upgraded from the trial."); }
        public void onApplicationUpdated(object sender, EventArgs e) { setStatus("The application was updated."); }

        /// <summary>
        /// Shows the service's backup state with the latest notice; the state is read off the UI
        /// thread (STOPPED while the service does not answer).
        /// </summary>
        private void setStatus(string newNotice)
        {
            // Kept so a later state change can redraw the line without losing this message.
            notice = newNotice;
            // getBackupState may wait on IPC, so it runs on a pool thread.
            ThreadPool.QueueUserWorkItem(delegate
            {
                string text = "Backup: " + SafeClientCommands.getBackupState() + (string.IsNullOrEmpty(newNotice) ? "" : "   " + newNotice);
                try
                {
                    // The label is set on the UI thread. BeginInvoke throws once the handle is
                    // gone, which is ignored.
                    BeginInvoke(new MethodInvoker(delegate { status.Text = text; }));
                }
                catch (Exception) { }
            });
        }
        #endregion
    }
}
