using System;
using System.Runtime.InteropServices;
using CyteRix.InterApp.Remoting;
using CyteRix.InterApp.Remoting.RemotedObjects;
using RalraRex.InterApp.Remoting.Eventing;

namespace RalraRex.InterApp.Remoting.RemotedObjects
{
    /// <summary>
    /// The service's progress, published by reference: clients read the figures live. The logic
    /// is LocalBackupProgress's; a MarshalByRefObject cannot derive from it, so this forwards.
    /// </summary>
    [ComVisible(false)]
    public class RemoteBackupProgress : RemotedObject, IBackupProgress
    {
        /// <summary>
        /// All figures live here, in the service process. Clients reach them by reference, so each
        /// read crosses the IPC channel.
        /// </summary>
        readonly LocalBackupProgress _progress = new LocalBackupProgress();

        /// <summary>Fired by signalUpdateAllPoperties with an empty PropertyName: all figures changed.</summary>
        public SelfCleansingEventHandler<PropertyChangedEventArgs> PropertyChanged = new SelfCleansingEventHandler<PropertyChangedEventArgs>();

        /// <summary>
        /// One event covers every figure, so a client rereads all of them instead of getting one
        /// event per change.
        /// </summary>
        public void signalUpdateAllPoperties()
        {
            // The field is public and can be replaced, hence the null test.
            if (PropertyChanged != null)
            {
                PropertyChanged.fireEvent(this, new PropertyChangedEventArgs(String.Empty));
            }
        }

        /// <summary>
        /// These have no setter: they change only through the increment methods and
        /// resetToDefaults.
        /// </summary>
        public float totalPercent { get { return _progress.totalPercent; } }
        public float filePercent { get { return _progress.filePercent; } }
        public float totalUploadPercent { get { return _progress.totalUploadPercent; } }
        /// <summary>
        /// The text and per-file figures have setters, so the writer sets them outright.
        /// </summary>
        public string miscAction { get { return _progress.miscAction; } set { _progress.miscAction = value; } }
        public string currentFilePath { get { return _progress.currentFilePath; } set { _progress.currentFilePath = value; } }
        public string currentFileName { get { return _progress.currentFileName; } set { _progress.currentFileName = value; } }
        public bool queueingComplete { get { return _progress.queueingComplete; } set { _progress.queueingComplete = value; } }
        public bool queueAnalysisComplete { get { return _progress.queueAnalysisComplete; } set { _progress.queueAnalysisComplete = value; } }
        public long queueFilesAnalysed { get { return _progress.queueFilesAnalysed; } set { _progress.queueFilesAnalysed = value; } }
        public long filesComplete { get { return _progress.filesComplete; } }
        public long bytesStored { get { return _progress.bytesStored; } }
        public long totalFiles { get { return _progress.totalFiles; } }
        public long realTimeTotalBytesPending { get { return _progress.realTimeTotalBytesPending; } }
        public long currentFileBytesComplete { get { return _progress.currentFileBytesComplete; } set { _progress.currentFileBytesComplete = value; } }
        public long currentFileSize { get { return _progress.currentFileSize; } set { _progress.currentFileSize = value; } }

        /// <summary>
        /// Every call forwards to _progress, so the counts follow LocalBackupProgress's rules.
        /// </summary>
        public void resetToDefaults() { _progress.resetToDefaults(); }
        public void incrementTotalFiles(long count) { _progress.incrementTotalFiles(count); }
        public void incrementBytesTotal(long bytes) { _progress.incrementBytesTotal(bytes); }
        public void incrementBytesStored(long bytes) { _progress.incrementBytesStored(bytes); }
        public void incrementBytesUploaded(long bytes) { _progress.incrementBytesUploaded(bytes); }
        public void incrementFilesComplete(long count) { _progress.incrementFilesComplete(count); }
    }
}
