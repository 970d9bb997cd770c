namespace RalraRex.RemoteData.Backup
{
    /// <summary>
    /// The answer of BackupAsync.runBackup.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum RunBackupReturnCode
    {
        OK,
        ALREADY_RUNNING,
        LICENCE_ERROR
    }
}
