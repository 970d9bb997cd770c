using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Reports the state and progress of a backup run to the server.
    /// </summary>
    [ComVisible(false)]
    public class SetBackupStateRequest : RequestParams<SetBackupStateResponse>
    {
        internal override string endPoint { get { return "backup/state"; } }
        public string backup_id { get; set; }
        public BackupStatus backup_status { get; set; }
        public int percent { get; set; }
        public string comment { get; set; }
        public long added_files { get; set; }
        public long added_folders { get; set; }
        public long changed_files { get; set; }
        public long changed_folders { get; set; }

        /// <summary>
        /// Percent and the four counts are sent exactly as passed, without clamping. Added and
        /// changed items are counted separately for files and folders.
        /// </summary>
        public SetBackupStateRequest(string backupId, BackupStatus backupStatus, int percent, string comment, long addedFiles, long addedFolders, long changedFiles, long changedFolders)
        {
            this.backup_id = backupId;
            this.backup_status = backupStatus;
            this.percent = percent;
            this.comment = comment;
            this.added_files = addedFiles;
            this.added_folders = addedFolders;
            this.changed_files = changedFiles;
            this.changed_folders = changedFolders;
        }
    }

    [ComVisible(false)]
    public class SetBackupStateResponse
    {
        /// <summary>
        /// The only answer is success; no per-item results come back.
        /// </summary>
        public bool success { get; set; }
    }
}
