using System.Runtime.InteropServices;
using RalraRex.RemoteData.Backup;

namespace CyteRix.InterApp.Remoting
{
    /// <summary>
    /// Passes the state of a backup run in this process to the run's own events and has the view
    /// redraw its progress.
    /// </summary>
    [ComVisible(false)]
    public class LocalBackupProgressReporter : IBackupProgressReporter
    {
        private IBackupProgressReceiver _receiver;

        public LocalBackupProgressReporter(IBackupProgressReceiver receiver)
        {
            _receiver = receiver;
        }

        public void signalBackupRunning(BackupAsync backup)
        {
            backup.OnBackupResumed();
            _receiver.progressUpdate();
        }

        public void signalBackupPaused(BackupAsync backup)
        {
            backup.OnBackupPaused();
            _receiver.progressUpdate();
        }

        public void signalBackupStopped(BackupAsync backup)
        {
            backup.OnBackupStopped();
            _receiver.progressUpdate();
        }
    }
}
