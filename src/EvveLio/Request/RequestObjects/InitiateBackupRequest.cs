/*
 * Request body for backup/initiate with an identifier and a backup type.
 */
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class InitiateBackupRequest : RequestParams<InitiateBackupResponse>
    {
        internal override string endPoint { get { return "backup/initiate"; } }
        public string backup_id { get; set; }
        /// <summary>
        /// Sent by name because of StringEnumConverter.
        /// </summary>
        public BackupType backup_type { get; set; }

        public InitiateBackupRequest(string backup_id, BackupType backup_type)
        {
            this.backup_id = backup_id;
            this.backup_type = backup_type;
        }
    }
}
