namespace CyteRix.InterApp.Remoting
{
    /// <summary>
    /// Told by a backup run when it runs, pauses and stops.
    /// </summary>
    public interface IBackupProgressReporter
    {
        void signalBackupRunning(RalraRex.RemoteData.Backup.BackupAsync backup);
        void signalBackupPaused(RalraRex.RemoteData.Backup.BackupAsync backup);
        void signalBackupStopped(RalraRex.RemoteData.Backup.BackupAsync backup);
    }

    /// <summary>
    /// A view that redraws when the progress it shows has changed.
    /// </summary>
    public interface IBackupProgressReceiver
    {
        void progressUpdate();
    }
}
