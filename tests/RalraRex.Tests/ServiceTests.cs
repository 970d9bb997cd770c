using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using RalraRex.DatabaseV2;
using RalraRex.InterApp;
using RalraRex.InterApp.Remoting.ClientServer;
using RalraRex.InterApp.Remoting.RemotedObjects;
using RalraRex.Models;
using Xunit;

namespace RalraRex.Tests
{
    /// <summary>
    /// A real service process ("RalraRex.exe --service", started by ServiceStarter) driven from
    /// this process through the IPC clients, as the GUI drives it.
    /// </summary>
    public class ServiceTests : MarshalByRefObject, IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "service-" + Guid.NewGuid().ToString("N"));
        readonly List<RemoteCommands.BackupState> states = new List<RemoteCommands.BackupState>();
        int licenceErrors;

        /// <summary>
        /// MarshalByRefObject with no lease: the service calls these handlers back by reference for
        /// as long as the process lives.
        /// </summary>
        public override object InitializeLifetimeService() { return null; }

        /// <summary>
        /// Callbacks arrive on remoting threads, hence the lock.
        /// </summary>
        void onState(object sender, EventArgs e) { lock (states) states.Add(((RemoteCommands)sender).backupState); }
        void onLicenceError(object sender, EventArgs e) { Interlocked.Increment(ref licenceErrors); }

        void onConnected(object sender, EventArgs e)
        {
            var commands = (RemoteCommands)SingleInstanceClients.commands.remoteObject.remotedObject;
            commands.BackupStateChanged.addHandler(onState);
            commands.LicenseError.addHandler(onLicenceError);
        }

        public ServiceTests()
        {
            Directory.CreateDirectory(root);
            Settings.SetValue(Settings.SettingKey.ApiToken, Guid.NewGuid().ToString("N"));
            using (var dc = StandardQueries.getControllerFromType(DB.file_cache))
            using (var cmd = dc.GetEmptyCommand())
            {
                cmd.CommandText = "DELETE FROM file_journal";
                cmd.ExecuteNonQuery();
            }
            Settings.ImportThread(Settings.ImportFlags.DEVICE_LICENCE | Settings.ImportFlags.DEVICE_USAGE | Settings.ImportFlags.ACCOUNT_LICENCE);
        }

        public void Dispose()
        {
            SingleInstanceClients.stopAllClients();
            // Only the service of this test's own output folder is ended.
            string service = typeof(ServiceStarter).Assembly.Location + "\0--service";
            // /proc cmdline separates arguments with NUL, so this matches this build's exe
            // followed by --service.
            foreach (string cmdline in Directory.GetDirectories("/proc").Where(d => File.Exists(d + "/cmdline")))
            {
                try
                {
                    // Processes that vanish or cannot be read are passed over.
                    if (File.ReadAllText(cmdline + "/cmdline").Contains(service))
                        System.Diagnostics.Process.GetProcessById(int.Parse(Path.GetFileName(cmdline))).Kill();
                }
                catch (Exception) { }
            }
            Directory.Delete(root, true);
        }

        static bool waitFor(Func<bool> condition, int seconds)
        {
            // Polls every 100 ms, seconds × 10 times, then checks once more.
            for (int i = 0; i < seconds * 10 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }

        [Fact]
        public void ServiceBacksUpOnCommandPausesStopsAndSignalsLicenceErrors()
        {
            for (int i = 0; i < 3; i++) File.WriteAllText(Path.Combine(root, "f" + i + ".txt"), "content " + i);
            var selection = new FileBrowserStatePersistence();
            selection.setDirCheckState(root, true);
            StatePersistence.setStatePersistence(selection);

            ServiceStarter.startService(true);
            SingleInstanceClients.initAllClients();
            SingleInstanceClients.commands.Connected += onConnected;
            SingleInstanceClients.connectClients();
            // Clients connected by an earlier test do not raise Connected again: the handlers are
            // added here too, once the service answers.
            Assert.True(waitFor(() => { try { onConnected(null, null); return SingleInstanceClients.backupProgress.remoteObject != null; } catch (Exception) { return false; } }, 20));

            Assert.True(SafeClientCommands.runSafeCommand(SafeClientCommands.COMMAND.START_BACKUP));
            Assert.True(waitFor(() => SafeClientCommands.getBackupState() == RemoteCommands.BackupState.RUNNING, 20));
            Assert.True(SafeClientCommands.runSafeCommand(SafeClientCommands.COMMAND.PAUSE_BACKUP));
            Assert.True(waitFor(() => SafeClientCommands.getBackupState() == RemoteCommands.BackupState.PAUSED, 10));
            Assert.True(SafeClientCommands.runSafeCommand(SafeClientCommands.COMMAND.RESUME_BACKUP));
            // After the resume the run goes on to finish by itself.
            Assert.True(waitFor(() => SafeClientCommands.getBackupState() == RemoteCommands.BackupState.STOPPED, 90));

            var progress = (RemoteBackupProgress)SingleInstanceClients.backupProgress.remoteObject.remotedObject;
            Assert.Equal(3, progress.totalFiles);
            Assert.Equal(3, progress.filesComplete);
            // Repeats are collapsed and states before the first PAUSED dropped, leaving PAUSED,
            // RUNNING, STOPPED.
            lock (states)
                Assert.Equal(new[] { RemoteCommands.BackupState.PAUSED, RemoteCommands.BackupState.RUNNING, RemoteCommands.BackupState.STOPPED },
                    states.Where((s, i) => i == 0 || states[i - 1] != s).SkipWhile(s => s != RemoteCommands.BackupState.PAUSED).ToArray());

            var client = new ALTANIXClient();
            var folder = client.getFoldersRecursive(client.rootResourceId, false).Single(f => f.folder_name == Path.GetFileName(root));
            Assert.Equal(new[] { "f0.txt", "f1.txt", "f2.txt" }, client.getFileList(folder.resource_id).Select(f => f.filename).OrderBy(n => n).ToArray());

            File.WriteAllText(Path.Combine(root, "late.txt"), "new");
            Assert.True(SafeClientCommands.runSafeCommand(SafeClientCommands.COMMAND.START_BACKUP));
            Assert.True(waitFor(() => SafeClientCommands.getBackupState() == RemoteCommands.BackupState.RUNNING, 20));
            Assert.True(SafeClientCommands.runSafeCommand(SafeClientCommands.COMMAND.STOP_BACKUP));
            Assert.True(waitFor(() => SafeClientCommands.getBackupState() == RemoteCommands.BackupState.STOPPED, 20));

            // No trial days left, so the next start must signal a licence error.
            Settings.SetValue(Settings.SettingKey.TrialDaysLeft, "0");
            // A stopped run may still be winding down (ALREADY_RUNNING): the start is sent again.
            Assert.True(waitFor(() => SafeClientCommands.runSafeCommand(SafeClientCommands.COMMAND.START_BACKUP) && waitFor(() => licenceErrors > 0, 1), 20), "licence error");
            Assert.Equal(RemoteCommands.BackupState.STOPPED, SafeClientCommands.getBackupState());
        }

        [Fact]
        public void AProgressSignalWithoutTheProgressObjectDoesNotThrow()
        {
            // A server whose remote object could not be obtained: the getter logs and gives null.
            var field = typeof(SingleInstanceServers).GetField("_backupProgress", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            // An IPCServer built without any constructor running.
            field.SetValue(null, System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(RalraRex.InterApp.Remoting.IPCServer)));
            try
            {
                Assert.Null(SingleInstanceServers.backupProgress);
                SafeServerCommands.signalProgressUpdate(true);
            }
            finally
            {
                // Restored so later tests get a real server.
                field.SetValue(null, null);
            }
        }
    }
}
