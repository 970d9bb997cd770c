/*
 * Holds the per-file record a backup queue starts from: local path, size, modification time, and
 * the checksum and resource id of any stored copy. The later queue stages derive from it or copy
 * these fields through their constructors.
 */
using System.Collections.Generic;

using System.Runtime.InteropServices;
using EvveLio.DataTransfer;


namespace CyteRix.RemoteData.Backup {
    [ComVisible(false)]
    public class BackupQueueItem {
        public string filePath;
        public long size;
        public long mtime;
        public string existingChecksum;
        public string existingResourceId;

        #region Constructors

        public BackupQueueItem() { }

        public BackupQueueItem(string filePath, 
                               long size, 
                               long mtime,
                               string existingChecksum,
                               string existingResourceId) {

            this.filePath = filePath;
            this.size     = size;
            this.mtime    = mtime;
            this.existingChecksum = existingChecksum;
            this.existingResourceId = existingResourceId;
        }
        #endregion

        /// <summary>
        /// Linear scan comparing filePath by exact, case-sensitive string equality; the first match
        /// wins, and with no match item stays null and false is returned.
        /// </summary>
        public static bool findInList(string fileName, List<BackupQueueItem> collection, out BackupQueueItem item) {

            item = null;
            int count = collection.Count;
            for (int i = 0; i < count; ++i) {
                if (fileName == collection[i].filePath) {
                    item = collection[i];
                    return true;
                }
            }

            return false;
        }
    }
}
