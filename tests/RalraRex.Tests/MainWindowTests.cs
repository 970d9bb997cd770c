using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CyteRix.Models;
using EvveLio.DataTransfer;
using RalraRex.Components;
using RalraRex.Controls;
using RalraRex.DatabaseV2;
using RalraRex.InterApp;
using RalraRex.InterApp.Remoting.ClientServer;
using RalraRex.Models;
using RalraRex.Panels;
using CheckState = RalraRex.Models.CheckState;
using RalraRex.Scheduling;
using Xunit;

namespace RalraRex.Tests
{
    /// <summary>
    /// Ends the backup service that the windows started (ServiceStarter) once the tests are done,
    /// with this process's IPC clients polling again (a closed window stops them), so that they see
    /// it go and report the next service's connection as a fresh start would.
    /// </summary>
    public class ServiceCleanup : IDisposable
    {
        public void Dispose()
        {
            if (SingleInstanceClients.backupProgress != null)
            {
                // Both abort flags are cleared before reconnecting, or the clients would not poll.
                SingleInstanceClients.commands.abort = SingleInstanceClients.backupProgress.abort = false;
                SingleInstanceClients.connectClients();
            }
            // Read by reflection, so it depends on ServiceStarter keeping a private static field
            // of this name.
            var service = (Process)typeof(ServiceStarter).GetField("_service", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            if (service != null && !service.HasExited)
            {
                service.Kill();
                // Gives the polling clients a second to see the service go.
                Thread.Sleep(1000);
            }
        }
    }

    /// <summary>
    /// The main window against the running stand-ins, under Xvfb, each test on an account of its
    /// own; the window starts the backup service when none answers.
    /// </summary>
    public class MainWindowTests : IDisposable, IClassFixture<ServiceCleanup>
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "mainwin-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every window opened, disposed in Dispose even if a test has already closed it.
        /// </summary>
        readonly List<Form> windows = new List<Form>();

        public MainWindowTests()
        {
            Directory.CreateDirectory(dir);
            Settings.SetValue(Settings.SettingKey.ApiToken, Guid.NewGuid().ToString("N"));
        }

        public void Dispose()
        {
            windows.ForEach(w => w.Dispose());
            Directory.Delete(dir, true);
        }

        MainWindow open()
        {
            var w = new MainWindow();
            windows.Add(w);
            // Show, not ShowDialog, keeps the test running. waitFor pumps the window's messages.
            w.Show();
            return w;
        }

        static IEnumerable<Control> all(Control c)
        {
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(all(x)));
        }

        static T one<T>(Control c) where T : Control
        {
            // The first in depth-first order.
            return all(c).OfType<T>().First();
        }

        static void click(Control c)
        {
            // Raises Click through the protected OnClick, unlike the MouseClick raised in the
            // Instant Backup tests.
            raise(c, "OnClick", EventArgs.Empty);
        }

        static void raise(Control c, string on, EventArgs e)
        {
            typeof(Control).GetMethod(on, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
        }

        /// <summary>
        /// A new account on a new device, with its trial imported: earlier runs' journal rows
        /// would count to its trial.
        /// </summary>
        static void newDevice()
        {
            using (var dc = StandardQueries.getControllerFromType(DB.file_cache))
            {
                var cmd = dc.GetEmptyCommand();
                cmd.CommandText = "DELETE FROM file_journal";
                cmd.ExecuteNonQuery();
            }
            Settings.ImportThread(Settings.ImportFlags.DEVICE_LICENCE | Settings.ImportFlags.DEVICE_USAGE);
        }

        /// <summary>
        /// The names of the files backed up in this device's copy of the folder.
        /// </summary>
        static string[] backedUp(string folder)
        {
            using (var client = new ALTANIXClient())
            {
                var f = client.getFoldersRecursive(client.rootResourceId, false).SingleOrDefault(x => x.folder_name == Path.GetFileName(folder));
                // No folder yet gives an empty array, so callers can poll before the first upload.
                // Names are sorted to compare with sorted expectations.
                return f == null ? new string[0] : client.getFileList(f.resource_id).Select(x => x.filename).OrderBy(x => x).ToArray();
            }
        }

        static void waitFor(Func<bool> done, int seconds = 30, int pause = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                // Pumps the UI on this thread so tree loading and timers get to run while waiting.
                Application.DoEvents();
                Thread.Sleep(pause);
            }
            // Checked once more after the deadline, so a timeout fails the test.
            Assert.True(done());
        }

        string write(string relative, string text)
        {
            string path = Path.Combine(dir, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Expands the tree from its root down to the folder, as a user would.
        /// </summary>
        static TreeNode nodeOf(FileSystemTreeView tree, string path)
        {
            // More than one child under the root means the root has been filled.
            waitFor(() => tree.Nodes.Count > 0 && tree.Nodes[0].Nodes.Count > 1);
            TreeNode node = tree.Nodes[0];
            // Ends only on an exact path match, so path must carry no trailing slash.
            while (!(node.Tag is Folder && ((Folder)node.Tag).path == path))
            {
                node.Expand();
                // The child whose path plus "/" is the longest prefix of path plus "/". The slash
                // stops "/tmp/ab" from matching a child "/tmp/a". Last throws if no child leads
                // on.
                node = node.Nodes.Cast<TreeNode>().Where(n => n.Tag is Folder).Select(n => new { n, p = ((Folder)n.Tag).path.TrimEnd('/') + "/" })
                    .Where(x => (path + "/").StartsWith(x.p)).OrderBy(x => x.p.Length).Last().n;
            }
            return node;
        }

        [Fact]
        public void TreeListsFoldersAndATickIsSaved()
        {
            write("a/1.txt", "1");
            write("b/2.txt", "2");
            var tree = one<FileSystemTreeView>(open());
            TreeNode node = nodeOf(tree, dir);
            node.Expand();
            Assert.Equal(new[] { "a", "b" }, node.Nodes.Cast<TreeNode>().Select(n => n.Text));

            node.Nodes[0].Checked = true;
            var saved = StatePersistence.getStatePersistence();
            Assert.Equal(CheckState.CHECKED, saved.getDirCheckState(Path.Combine(dir, "a")));
            // Only one of the two subfolders is ticked, so the parent is saved as intermediate.
            Assert.Equal(CheckState.INTERMEDIATE, saved.getDirCheckState(dir));
            Assert.Equal((int)CheckState.INTERMEDIATE, node.StateImageIndex);
        }

        [Fact]
        public void FileListShowsTheSelectedFoldersFiles()
        {
            write("x.txt", "x");
            write("y.dat", "yy");
            write("sub/z.txt", "z");
            var w = open();
            var tree = one<FileSystemTreeView>(w);
            var list = one<FileListView>(w);
            tree.SelectedNode = nodeOf(tree, dir);
            Assert.Equal(new[] { "x.txt", "y.dat" }, list.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(n => n));
            Assert.DoesNotContain(list.Items.Cast<ListViewItem>(), i => i.Checked);

            // Ticking the folder ticks its files, and a file ticked in the list is saved.
            tree.SelectedNode.Checked = true;
            Assert.All(list.Items.Cast<ListViewItem>(), i => Assert.True(i.Checked));
            list.Items[0].Checked = false;
            // Unticking in the list saves false for that file's full path.
            Assert.False(StatePersistence.getStatePersistence().getFileCheckState(((FileListViewItem)list.Items[0]).fileInfo.FullName));
        }

        [Fact]
        public void BackupNowMakesTheServiceBackUpTheTickedFolder()
        {
            newDevice();
            // A fresh selection, so ticks left by earlier tests do not widen the backup.
            StatePersistence.setStatePersistence(new FileBrowserStatePersistence());
            write("pick/p1.txt", "p1");
            write("pick/deep/p2.txt", "p2");
            write("other/o.txt", "o");
            var w = open();
            nodeOf(one<FileSystemTreeView>(w), Path.Combine(dir, "pick")).Checked = true;
            // Ping throws until the service answers. Starting the service can take up to 60 s.
            waitFor(() => { try { return SingleInstanceClients.commands.remoteObject.Ping(); } catch (Exception) { return false; } }, 60);

            click(all(w).OfType<RalraRex.Controls.SkinV2.Button>().Single(b => b.text == "Backup Now"));
            // Each poll queries the server, hence the 500 ms pause.
            waitFor(() => backedUp(Path.Combine(dir, "pick", "deep")).Length == 1, 60, 500);
            Assert.Equal(new[] { "p1.txt" }, backedUp(Path.Combine(dir, "pick")));
            // The unticked sibling folder must stay out of the backup.
            Assert.Empty(backedUp(Path.Combine(dir, "other")));
        }

        [Fact]
        public void FilesDroppedOnInstantBackupAreBackedUp()
        {
            newDevice();
            write("drop/a.txt", "aaa");
            write("drop/b.bin", "bbbb");
            string single = write("one.txt", "1");
            var panel = one<DragDropPanel>(open());
            bool complete = false;
            panel.DragDropOperationComplete += (s, e) => complete = true;
            var data = new DataObject(DataFormats.FileDrop, new[] { Path.Combine(dir, "drop"), single });
            var enter = new DragEventArgs(data, 0, 10, 10, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.None);
            raise(panel, "OnDragEnter", enter);
            Assert.Equal(DragDropEffects.Copy, enter.Effect);
            // A folder and a lone file: the folder's files go under its own name, the lone file
            // under dir's name.
            raise(panel, "OnDragDrop", new DragEventArgs(data, 0, 10, 10, DragDropEffects.Copy, DragDropEffects.Copy));

            waitFor(() => complete, 60);
            Assert.Equal(new[] { "a.txt", "b.bin" }, backedUp(Path.Combine(dir, "drop")));
            Assert.Equal(new[] { "one.txt" }, backedUp(dir));
        }

        [Fact]
        public void RestoreListShowsBackedUpFilesAndRestoresATickedOne()
        {
            string path = write("report.txt", "the report's text");
            using (var client = new ALTANIXClient())
            {
                var accessor = new VSS.StandardFile();
                string sigHash = FileManager.getMD5FromFile(JahDiff.getFileSignaturePath(path, accessor), accessor);
                // Uploaded straight to the server, so the restore list has one file without
                // running a backup.
                client.uploadFile(path, client.rootResourceId, sigHash, FileManager.getMD5FromFile(path, accessor), new FileInfo(path).Length);
            }
            var w = open();
            one<TabControl>(w).SelectedTab = one<TabControl>(w).TabPages.Cast<TabPage>().Single(t => t.Text == "Restore");
            var list = one<RestoreFileListView>(w);
            waitFor(() => list.Items.Count == 1);
            Assert.Equal("report.txt", list.Items[0].Text);

            string target = Directory.CreateDirectory(Path.Combine(dir, "restored")).FullName;
            // Returns the count restored: none while nothing is ticked.
            Assert.Equal(0, w.restore(target));
            list.Items[0].Checked = true;
            Assert.Equal(1, w.restore(target));
            Assert.Equal("the report's text", File.ReadAllText(Path.Combine(target, "report.txt")));
        }

        [Fact]
        public void ScheduleSurvivesARestart()
        {
            // Both saved schedules are cleared so the first window starts blank.
            Settings.SetValue(Settings.SettingKey.WeekDaySelectionState, "");
            Settings.SetValue(Settings.SettingKey.MonthDaySelectionState, "");
            var w = open();
            click(one<DayOfWeekSelector>(w).Controls.OfType<CheckBox>().First());
            click(one<DayOfMonthSelector>(w).Controls.OfType<CheckBox>().Single(c => c.Text == "15"));
            w.Close();

            w = open();
            // The first weekday box is the first field, and the week part ends at "|".
            Assert.StartsWith("1,0,0,0,0,0,0|0,", one<DayOfWeekSelector>(w).getStateString());
            // Day 15 is index 14.
            Assert.Equal("1", one<DayOfMonthSelector>(w).getStateString().Split(',')[14]);
            Assert.Equal(one<DayOfWeekSelector>(w).getStateString(), Settings.GetSetting(Settings.SettingKey.WeekDaySelectionState).value);
        }

        [Fact]
        public void NetworkShareDialogAddsAShareToTheTreeAndTheSavedLogons()
        {
            Directory.CreateDirectory(Path.Combine(dir, "shared"));
            // Built from dir: "/tmp/mainwin-x" becomes "\\tmp\mainwin-x".
            string share = "\\\\" + dir.TrimStart('/').Replace('/', '\\');
            var tree = one<FileSystemTreeView>(open());
            waitFor(() => tree.Nodes.Count > 0 && tree.Nodes[0].ContextMenuStrip == tree.addNetworkNodeContectMenu);

            // PerformClick opens the dialog modally and blocks, so this UI-thread timer fills it
            // in. The first box takes the path, the second the username.
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    var dialog = Application.OpenForms.OfType<AddSharePathDialog>().FirstOrDefault();
                    if (dialog == null) return;
                    timer.Stop();
                    var boxes = dialog.Controls.OfType<TextBox>().ToList();
                    boxes[0].Text = share;
                    boxes[1].Text = "backup";
                    // Setting DialogResult closes the modal dialog.
                    dialog.DialogResult = DialogResult.OK;
                };
                timer.Start();
                tree.addNetworkNodeContectMenu.Items[0].PerformClick();
            }

            TreeNode node = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == share);
            Assert.Equal(tree.removeNetworkNodeContextMenu, node.ContextMenuStrip);
            node.Expand();
            Assert.Equal("shared", node.Nodes[0].Text);
            // The saved logons are unprotected with this computer's identity.
            var saved = NetworkShareACL.fromProtectedString(Settings.GetSetting(Settings.SettingKey.NAL).value, Settings.cachedSettings.ComputerIdentity);
            Assert.Equal("backup", saved.Single(c => c.sharePath == share).username);

            tree.SelectedNode = node;
            // Removal acts on the selected node.
            tree.removeNetworkNodeContextMenu.Items[0].PerformClick();
            Assert.DoesNotContain(tree.Nodes[0].Nodes.Cast<TreeNode>(), n => n.Text == share);
            Assert.DoesNotContain(Settings.networkShareACL, c => c.sharePath == share);
        }
    }
}
