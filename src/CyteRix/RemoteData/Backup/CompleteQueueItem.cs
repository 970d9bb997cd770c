/*
 * Pairs a folder-creation stage item with a remote parent folder id and a count of failed
 * completion attempts; disposing it disposes the wrapped folder item, which in turn releases the
 * upload item's temporary files.
 */
using System;
using System.Runtime.InteropServices;

using VSS;

using RalraRex;
using RalraRex.Utilities;
using RalraRex.DatabaseV2;


namespace CyteRix.RemoteData.Backup {
    [ComVisible(false)]
    public class CompleteQueueItem : IDisposable {

        public string parentFolderId;
        public FolderCreateQueueItem folderCreateQueueItem;
        public int failedCompleteCount = 0;

        public CompleteQueueItem(FolderCreateQueueItem folderCreateQueueItem, string parentFolderId) {
            this.folderCreateQueueItem      = folderCreateQueueItem;
            this.parentFolderId             = parentFolderId;
        }


    #region IDisposable Members

        public void Dispose() {
            if (folderCreateQueueItem != null) { folderCreateQueueItem.Dispose(); }
        }

        #endregion
    }
}
