using System.Threading;
using CyteRix.InterApp.Remoting.RemotedObjects;

namespace CyteRix.RemoteData.Backup
{
    /// <summary>
    /// The upload side of a backup run, as BackupAsync drives it.
    /// </summary>
    public interface IAsyncUploadProcessor
    {
        void startProcessing();
        void setProcessingDone();
        void updateSiteBackupProgressAsync(IBackupProgress progress);
        ManualResetEvent processingDone { get; }
    }
}
