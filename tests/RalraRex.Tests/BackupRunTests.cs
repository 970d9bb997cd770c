using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CyteRix.InterApp.Remoting;
using CyteRix.RemoteData.Backup;
using EvveLio.DataTransfer;
using EvveLio.Request.RequestObjects;
using RalraRex.DatabaseV2;
using RalraRex.Models;
using RalraRex.RemoteData.Backup;
using VSS;
using Xunit;

namespace RalraRex.Tests
{
    /// <summary>
    /// Backup runs against the stand-ins (stubs/standins.sh start). Each test is a new trial
    /// account on the API stand-in (its own token), with its own temp folder and an empty journal.
    /// </summary>
    public class BackupRunTests : IDisposable, IBackupProgressReceiver
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "backuprun-" + Guid.NewGuid().ToString("N"));
        int redraws;

        /// <summary>
        /// Called from the run's threads, hence Interlocked.
        /// </summary>
        void IBackupProgressReceiver.progressUpdate() { Interlocked.Increment(ref redraws); }

        static void Sql(string sql, DB db)
        {
            using (var dc = StandardQueries.getControllerFromType(db))
            using (var cmd = dc.GetEmptyCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        public BackupRunTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            // A new token means a new trial account. Files ending in "bak" are left out by the
            // user's filter.
            Settings.SetValue(Settings.SettingKey.ApiToken, Guid.NewGuid().ToString("N"));
            Settings.SetValue(Settings.SettingKey.UserFileExclusions, "bak");
            // The journal and signature cache are emptied, so the first run treats every file as
            // new.
            Sql("DELETE FROM file_journal", DB.file_cache);
            Sql("DELETE FROM signature", DB.sig_cache);
            // As the service does before a run: the licence and usage of this device.
            Settings.ImportThread(Settings.ImportFlags.DEVICE_LICENCE | Settings.ImportFlags.DEVICE_USAGE | Settings.ImportFlags.ACCOUNT_LICENCE);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        string Write(string relative, string text)
        {
            string path = Path.Combine(root, relative);
            File.WriteAllText(path, text);
            return path;
        }

        static void Select(params string[] folders)
        {
            var s = new FileBrowserStatePersistence();
            // The first folder is selected, and every later one is unselected beneath it.
            s.setDirCheckState(folders[0], true);
            foreach (string excluded in folders.Skip(1)) s.setDirCheckState(excluded, false);
            StatePersistence.setStatePersistence(s);
        }

        static void WaitForEnd(BackupAsync run, int seconds)
        {
            // Polls every 100 ms, at most seconds * 10 times.
            for (int i = 0; i < seconds * 10 && run.isRunning(); i++) Thread.Sleep(100);
            Assert.False(run.isRunning(), "the run did not end");
        }

        void FullRun()
        {
            var run = new BackupAsync(new LocalBackupProgressReporter(this), new LocalBackupProgress());
            Assert.Equal(RunBackupReturnCode.OK, run.runBackup(false));
            WaitForEnd(run, 60);
        }

        /// <summary>Journal row of a file: path is its remote parent, "{source:DEVICE}\" + folder + "\".</summary>
        static file_journal JournalRow(string file)
        {
            using (var dc = StandardQueries.getControllerFromType(DB.file_cache))
            using (var cmd = dc.GetEmptyCommand())
            {
                cmd.CommandText = "SELECT resourceId FROM file_journal WHERE path = @path AND fileName = @name";
                // The folder keeps the separators the OS gives it. Only the source prefix and the
                // trailing separator are backslashes.
                cmd.Parameters.AddWithValue("@path", "{source:" + Settings.GetSetting(Settings.SettingKey.ComputerSourceID).value + "}\\" + Path.GetDirectoryName(file) + "\\");
                cmd.Parameters.AddWithValue("@name", Path.GetFileName(file));
                // No row gives null, and so does DBNull, through the "as" cast.
                string id = cmd.ExecuteScalar() as string;
                if (id == null) return null;
                var row = new file_journal { resourceId = id };
                row.Load(dc);
                return row;
            }
        }

        /// <summary>The files the API stand-in holds in a local folder, found by name from the device root.</summary>
        static Dictionary<string, FileDetail> ServerFiles(string folder)
        {
            using (var client = new ALTANIXClient())
            {
                string id = client.rootResourceId;
                // Walks down from the device root one folder name at a time, accepting either
                // slash. A missing folder gives an empty result.
                foreach (string name in folder.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    FolderDetail f = client.getFolderList(id).FirstOrDefault(d => d.folder_name == name);
                    if (f == null) return new Dictionary<string, FileDetail>();
                    id = f.resource_id;
                }
                return client.getFileList(id).ToDictionary(f => f.filename);
            }
        }

        static string Md5(string path)
        {
            return FileManager.getMD5FromFile(path, new StandardFile());
        }

        [Fact]
        public void FullRunBacksUpTheSelectionThenOnlyWhatChanged()
        {
            string a = Write("a.txt", "first version of a, " + new string('x', 4000));
            string b = Write("sub/b.txt", "b stays as it is");
            Write("skip.bak", "left out by the user's extension filter");
            Write("~lock.txt", "left out by the temporary-name prefix");
            Directory.CreateDirectory(Path.Combine(root, "private"));
            Write("private/p.txt", "left out by the selection");
            Select(root, Path.Combine(root, "private"));

            int stopped = 0;
            var run = new BackupAsync(new LocalBackupProgressReporter(this), new LocalBackupProgress());
            run.BackupStopped += (s, e) => Interlocked.Increment(ref stopped);
            Assert.Equal(RunBackupReturnCode.OK, run.runBackup(false));
            WaitForEnd(run, 60);
            // Both the stop event and the progress redraws must have fired at least once.
            Assert.True(stopped > 0 && redraws > 0);

            Dictionary<string, FileDetail> top = ServerFiles(root), sub = ServerFiles(Path.Combine(root, "sub"));
            Assert.Equal(new[] { "a.txt" }, top.Keys.ToArray());
            Assert.Equal(new[] { "b.txt" }, sub.Keys.ToArray());
            Assert.Empty(ServerFiles(Path.Combine(root, "private")));
            file_journal rowA = JournalRow(a), rowB = JournalRow(b);
            Assert.Equal(top["a.txt"].resource_id, rowA.resourceId);
            Assert.Equal(Md5(a), rowA.hash);
            Assert.Equal(sub["b.txt"].resource_id, rowB.resourceId);
            // The journal holds the write time as DateTime.ToBinary.
            Assert.Equal(File.GetLastWriteTime(b).ToBinary(), rowB.mtime);
            Assert.Equal(1, StandardQueries.executeScalarLong("SELECT COUNT(*) FROM signature WHERE resourceId = '" + rowA.resourceId + "' AND length(sig) > 0", DB.sig_cache));

            // One file changed, one added, one unchanged.
            string oldA = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The old content is kept for the patch check at the end.
            File.Copy(a, oldA);
            string oldMd5 = Md5(a);
            File.AppendAllText(a, " and a second version");
            // Moved a minute on, so the write time differs from the mtime in the journal.
            File.SetLastWriteTime(a, DateTime.Now.AddMinutes(1));
            string c = Write("sub/c.txt", "c is new");
            // A mark on b's row that a new upload of b would overwrite.
            Sql("UPDATE file_journal SET servertime = 7 WHERE resourceId = '" + rowB.resourceId + "'", DB.file_cache);
            FullRun();

            top = ServerFiles(root);
            sub = ServerFiles(Path.Combine(root, "sub"));
            Assert.Equal(2, top["a.txt"].version);
            Assert.Equal(Md5(a), top["a.txt"].checksum);
            Assert.Equal(1, sub["b.txt"].version);
            // A servertime still at 7 shows that b was not uploaded again.
            Assert.Equal(7, JournalRow(b).servertime);
            Assert.Equal(new[] { "b.txt", "c.txt" }, sub.Keys.OrderBy(k => k).ToArray());
            Assert.Equal(Md5(a), JournalRow(a).hash);
            Assert.Equal(sub["c.txt"].resource_id, JournalRow(c).resourceId);

            // The new version was stored as a delta on the old one: the old data patched with it is
            // the new file.
            using (var client = new ALTANIXClient())
            {
                Assert.True(client.patchFile(rowA.resourceId, oldA, "", new byte[0], oldMd5, Md5(a)));
            }
            Assert.Equal(File.ReadAllText(a), File.ReadAllText(oldA));
            File.Delete(oldA);
        }
    
        [Fact]
        public void DragDropRunBacksUpTheDroppedFiles()
        {
            string a = Write("a.txt", "dropped");
            string b = Write("sub/b.txt", "dropped too");
            Write("sub/c.txt", "not dropped");
            var progress = new LocalBackupProgress();
            var run = new BackupAsync(new LocalBackupProgressReporter(this), progress);
            Assert.Equal(RunBackupReturnCode.OK, run.runBackup(true));
            // As DragDropPanel queues a drop.
            run._queueingDone = false;
            progress.queueingComplete = false;
            foreach (string f in new[] { a, b })
            {
                var fi = new FileInfo(f);
                // Both flags return to true only after every item has been queued.
                run.addQueueItem(new BackupQueueItem(f, fi.Length, fi.LastWriteTime.ToBinary(), "", ""));
            }
            run._queueingDone = true;
            progress.queueingComplete = true;
            WaitForEnd(run, 60);

            Assert.Equal(new[] { "a.txt" }, ServerFiles(root).Keys.ToArray());
            Assert.Equal(new[] { "b.txt" }, ServerFiles(Path.Combine(root, "sub")).Keys.ToArray());
            Assert.Equal(Md5(b), JournalRow(b).hash);
            // Only the two dropped files are counted; c was not dropped.
            Assert.Equal(2, progress.filesComplete);
        }

        [Fact]
        public void PausedRunResumesAndAStoppedRunEnds()
        {
            // Two files: each upload of a trial run is followed by the throttle's pause (3.2 s here).
            foreach (string name in new[] { "a.txt", "sub/c.txt" }) Write(name, "data of " + name);
            Select(root);
            var progress = new LocalBackupProgress();
            var run = new BackupAsync(new LocalBackupProgressReporter(this), progress);
            var events = new List<string>();
            run.BackupPaused += (s, e) => { lock (events) events.Add("paused"); };
            run.BackupRunning += (s, e) => { lock (events) events.Add("running"); };
            run.BackupStopped += (s, e) => { lock (events) events.Add("stopped"); };
            Assert.Equal(RunBackupReturnCode.OK, run.runBackup(false));
            // Waits up to 30 s for the first file to finish.
            for (int i = 0; i < 300 && progress.filesComplete == 0; i++) Thread.Sleep(100);
            string firstId = run.currentBackupId;

            run.pauseBackup();
            Assert.True(run.isPaused);
            run.resumeBackup();
            Assert.False(run.isPaused);
            run.stopBackup();
            WaitForEnd(run, 15);
            // Stopped before the second file could finish.
            Assert.True(progress.filesComplete < 2);
            // Only the first four events are checked.
            lock (events) Assert.Equal(new[] { "running", "paused", "running", "stopped" }, events.Take(4).ToArray());

            // The same controller runs again, as the service's does, under a new backup id.
            Assert.Equal(RunBackupReturnCode.OK, run.runBackup(false));
            WaitForEnd(run, 60);
            Assert.NotEqual(firstId, run.currentBackupId);
            // The second run completes both files, one at the root and one in sub.
            Assert.Equal(2, ServerFiles(root).Count + ServerFiles(Path.Combine(root, "sub")).Count);
        }

        [Fact]
        public void ADropWhileAFullRunIsRunningLeavesTheFullRunAsItWas()
        {
            Write("a.txt", "data of a");
            Select(root);
            var run = new BackupAsync(new LocalBackupProgressReporter(this), new LocalBackupProgress());
            Assert.Equal(RunBackupReturnCode.OK, run.runBackup(false));
            // A drop cannot start while a full run is in progress.
            Assert.Equal(RunBackupReturnCode.ALREADY_RUNNING, run.runBackup(true));
            WaitForEnd(run, 60);
            Assert.Equal(new[] { "a.txt" }, ServerFiles(root).Keys.ToArray());
        }

        [Fact]
        public void TrialRunStopsAtThirtyFiles()
        {
            // 29 files already backed up from elsewhere on this device.
            using (var dc = StandardQueries.getControllerFromType(DB.file_cache))
            {
                // Together with these 29 rows, a trial allows only one more file, so just one of
                // the three is sent.
                for (int i = 0; i < 29; i++)
                {
                    var row = new file_journal();
                    row.populate(Guid.NewGuid().ToString("N"), "{source:}\\elsewhere\\", i + ".txt", "0123456789abcdef0123456789abcdef", 1, 0, 0, 0);
                    row.Save(dc);
                }
            }
            foreach (string name in new[] { "a.txt", "b.txt", "c.txt" }) Write(name, "data of " + name);
            Select(root);
            FullRun();

            Assert.Single(ServerFiles(root));
            // The 29 seeded rows plus the one uploaded file make 30.
            Assert.Equal(30, StandardQueries.executeScalarLong("SELECT COUNT(*) FROM file_journal WHERE length(hash) > 7", DB.file_cache));
        }

        [Fact]
        public void NoTrialDayLeftRefusesTheRun()
        {
            Write("a.txt", "never sent");
            Select(root);
            Settings.SetValue(Settings.SettingKey.LicenceID, "0");
            // A trial with no days left is refused before any run starts.
            Settings.SetValue(Settings.SettingKey.TrialDaysLeft, "0");
            var run = new BackupAsync(new LocalBackupProgressReporter(this), new LocalBackupProgress());
            Assert.Equal(RunBackupReturnCode.LICENCE_ERROR, run.runBackup(false));
            Assert.False(run.isRunning());
            Assert.Empty(ServerFiles(root));
        }
    }
}
