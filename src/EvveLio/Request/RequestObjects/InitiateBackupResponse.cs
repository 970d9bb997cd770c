/*
 * Result of backup/initiate: a success flag and the backup identifier.
 */
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class InitiateBackupResponse
    {
        public bool success { get; set; }
        public string backup_id { get; set; }
    }
}
