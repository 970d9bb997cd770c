namespace RalraRex.RemoteData.Backup
{
    /// <summary>
    /// A file_journal row found for a queued file while the backup queue is analysed.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class AnalyseResultItem
    {
        public long mtime;
        public string file;
        public string dbChecksum;
        public string resourceId;
    }
}
