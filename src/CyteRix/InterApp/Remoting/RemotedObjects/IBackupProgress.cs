namespace CyteRix.InterApp.Remoting.RemotedObjects
{
    /// <summary>
    /// The figures of a running backup, shown by the progress panels and published to the GUI.
    /// </summary>
    public interface IBackupProgress
    {
        float totalPercent { get; }
        float filePercent { get; }
        float totalUploadPercent { get; }
        string miscAction { get; set; }
        string currentFilePath { get; set; }
        string currentFileName { get; set; }
        bool queueingComplete { get; set; }
        bool queueAnalysisComplete { get; set; }
        long queueFilesAnalysed { get; set; }
        long filesComplete { get; }
        long bytesStored { get; }
        long totalFiles { get; }
        long realTimeTotalBytesPending { get; }
        long currentFileBytesComplete { get; set; }
        long currentFileSize { get; set; }

        void resetToDefaults();
        void incrementTotalFiles(long count);
        void incrementBytesTotal(long bytes);
        void incrementBytesStored(long bytes);
        void incrementBytesUploaded(long bytes);
        void incrementFilesComplete(long count);
    }
}
