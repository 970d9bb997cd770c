/*
 * Records, for an upload item, its local parent directory and the matching remote path under the
 * device's source root, plus a retry counter for folder creation; Dispose passes on to the upload
 * item.
 */
using System;
using System.Runtime.InteropServices;
using VSS;

namespace CyteRix.RemoteData.Backup {
    [ComVisible(false)]
    public class FolderCreateQueueItem : IDisposable {

        public string parentPath;
        public string remoteParentPath;
        public UploadQueueItem uploadQueueItem;
        public int failedFolderAttempts = 0;

        public FolderCreateQueueItem(UploadQueueItem uploadQueueItem, string deviceId) {

            this.uploadQueueItem = uploadQueueItem;

            parentPath          = System.IO.Path.GetDirectoryName(uploadQueueItem.filePath).TrimEnd('\\') + '\\';
            remoteParentPath    = string.Format("{{source:{0}}}\\{1}", deviceId, parentPath);
        }


    #region IDisposable Members

        public void Dispose() {
            if (uploadQueueItem != null) { uploadQueueItem.Dispose(); }
        }

        #endregion
    }
}
