using System;
using CyteRix.InterApp.Remoting;
using CyteRix.RemoteData.Backup;
using RalraRex.InterApp.Remoting.ClientServer;
using RalraRex.InterApp.Remoting.RemotedObjects;
using RalraRex.RemoteData.Backup;

namespace RalraRex.InterApp
{
    /// <summary>
    /// The backup service: publishes the IPC objects and answers the commands the GUI sends with
    /// one backup run, whose progress is the published progress object.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class BackupService : IBackupProgressReceiver
    {
        private readonly BackupAsync backup;

        public BackupService()
        {
            Settings.settingsConsumer = Settings.SettingsConsumer.SERVICE;
            SingleInstanceServers.startAllServers();
            RemoteCommands commands = SingleInstanceServers.commands;

            backup = new BackupAsync(new LocalBackupProgressReporter(this), SingleInstanceServers.backupProgress);
            backup.BackupRunning += (s, e) => commands.backupState = RemoteCommands.BackupState.RUNNING;
            backup.BackupPaused += (s, e) => commands.backupState = RemoteCommands.BackupState.PAUSED;
            backup.BackupStopped += (s, e) => commands.backupState = RemoteCommands.BackupState.STOPPED;

            commands.StartBackup.addHandler((s, e) => backup.runBackup(false));
            commands.StopBackup.addHandler((s, e) => backup.stopBackup());
            commands.PauseBackup.addHandler((s, e) => backup.pauseBackup());
            commands.ResumeBackup.addHandler((s, e) => backup.resumeBackup());
            commands.ClientChangedPerformanceSettings.addHandler((s, e) => PerformanceMonitor.refreshPreferences());

            // The first read of the cached settings starts the import of licence and usage.
            CachedSettings cached = Settings.cachedSettings;
        }

        public void progressUpdate()
        {
            SafeServerCommands.signalProgressUpdate(true);
        }
    }
}
