using System;
using System.Runtime.InteropServices;
using System.Threading;
using CyteRix.InterApp.Remoting.RemotedObjects;

namespace CyteRix.InterApp.Remoting
{
    /// <summary>
    /// The figures of a backup run in this process; RemoteBackupProgress publishes one of these.
    /// Counters are added to atomically, as the backup threads write them together.
    /// </summary>
    [ComVisible(false)]
    public class LocalBackupProgress : IBackupProgress
    {
        long _totalFiles, _filesComplete, _bytesTotal, _bytesStored, _bytesUploaded, _queueFilesAnalysed, _currentFileBytesComplete, _currentFileSize;

        public LocalBackupProgress()
        {
            resetToDefaults();
        }

        /// <summary>Share of all queued bytes that are done (stored or passed over), 0..1.</summary>
        public float totalPercent { get { return fraction(bytesStored, Interlocked.Read(ref _bytesTotal)); } }
        /// <summary>Share of the current file that is sent, 0..1.</summary>
        public float filePercent { get { return fraction(currentFileBytesComplete, currentFileSize); } }
        /// <summary>Share of all queued bytes that are sent, counted live during uploads, 0..1.</summary>
        public float totalUploadPercent { get { return fraction(Interlocked.Read(ref _bytesUploaded), Interlocked.Read(ref _bytesTotal)); } }
        public string miscAction { get; set; }
        public string currentFilePath { get; set; }
        public string currentFileName { get; set; }
        public bool queueingComplete { get; set; }
        public bool queueAnalysisComplete { get; set; }
        public long queueFilesAnalysed { get { return Interlocked.Read(ref _queueFilesAnalysed); } set { Interlocked.Exchange(ref _queueFilesAnalysed, value); } }
        public long filesComplete { get { return Interlocked.Read(ref _filesComplete); } }
        public long bytesStored { get { return Interlocked.Read(ref _bytesStored); } }
        public long totalFiles { get { return Interlocked.Read(ref _totalFiles); } }
        /// <summary>Bytes queued and not yet sent.</summary>
        public long realTimeTotalBytesPending { get { return Math.Max(0, Interlocked.Read(ref _bytesTotal) - Interlocked.Read(ref _bytesUploaded)); } }
        public long currentFileBytesComplete { get { return Interlocked.Read(ref _currentFileBytesComplete); } set { Interlocked.Exchange(ref _currentFileBytesComplete, value); } }
        public long currentFileSize { get { return Interlocked.Read(ref _currentFileSize); } set { Interlocked.Exchange(ref _currentFileSize, value); } }

        public void resetToDefaults()
        {
            Interlocked.Exchange(ref _totalFiles, 0);
            Interlocked.Exchange(ref _filesComplete, 0);
            Interlocked.Exchange(ref _bytesTotal, 0);
            Interlocked.Exchange(ref _bytesStored, 0);
            Interlocked.Exchange(ref _bytesUploaded, 0);
            queueFilesAnalysed = 0;
            currentFileBytesComplete = 0;
            currentFileSize = 0;
            miscAction = "";
            currentFilePath = "";
            currentFileName = "";
            queueingComplete = false;
            queueAnalysisComplete = false;
        }

        public void incrementTotalFiles(long count) { Interlocked.Add(ref _totalFiles, count); }
        public void incrementBytesTotal(long bytes) { Interlocked.Add(ref _bytesTotal, bytes); }
        public void incrementBytesStored(long bytes) { Interlocked.Add(ref _bytesStored, bytes); }
        public void incrementBytesUploaded(long bytes) { Interlocked.Add(ref _bytesUploaded, bytes); }
        public void incrementFilesComplete(long count) { Interlocked.Add(ref _filesComplete, count); }

        static float fraction(long part, long whole)
        {
            return whole <= 0 ? 0f : Math.Max(0f, Math.Min(1f, (float)part / whole));
        }
    }
}
