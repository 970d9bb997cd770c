/*
 * Extends a queued file record with three values: the MD5 of the file, the path of a signature
 * file generated for it, and the MD5 of that signature, which the key property joins. One
 * constructor computes these from a BackupQueueItem through the supplied file accessor and refuses
 * to build the item if any of them is missing. Dispose deletes the signature file, a temporary
 * file this item owns.
 */
using System;
using System.Runtime.InteropServices;
using EvveLio.DataTransfer;
using VSS;
using System.IO;

namespace CyteRix.RemoteData.Backup {
    [ComVisible(false)]
    public class DataCheckQueueItem : BackupQueueItem, IDisposable {
        public string checksum;
        public string sighash;
        public string pathToSig;

        /// <summary>
        /// Joins the two hashes with a dot, so checksum "abc" and sighash "def" give "abc.def"; a
        /// null part becomes empty text.
        /// </summary>
        public string key {
            get { return checksum + "." + sighash; }
        }

        #region Constructors
        public DataCheckQueueItem() { }

        public DataCheckQueueItem(string fileName, 
                                  long size, 
                                  long mtime,
                                  string checksum,
                                  string sighash,
                                  string pathToSig,
                                  string existingChecksum,
                                  string existingResourceId) : base(fileName, size, mtime, existingChecksum, existingResourceId)
        {

            this.checksum   = checksum;
            this.sighash    = sighash;
            this.pathToSig  = pathToSig;
        }


        public DataCheckQueueItem(Backup.BackupQueueItem uploadQueueItem, IFileAccessor fileAccessor)
            : base(uploadQueueItem.filePath,
                   uploadQueueItem.size,
                   uploadQueueItem.mtime,
                   uploadQueueItem.existingChecksum,
                   uploadQueueItem.existingResourceId)
        {
            try {
                checksum = FileManager.getMD5FromFile(filePath, fileAccessor);
                pathToSig = JahDiff.getFileSignaturePath(filePath, fileAccessor);
                sighash = FileManager.getMD5FromFile(pathToSig, fileAccessor);
            } catch (Exception) { }
        
              // Exceptions inside the try are swallowed, so this check is the only failure signal;
              // the signature file is deleted before throwing so a partly built item leaves no
              // temporary file behind.
              if (string.IsNullOrEmpty(checksum) ||
                  string.IsNullOrEmpty(pathToSig) ||
                  string.IsNullOrEmpty(sighash))
              {
                  Dispose();
                  throw new Exception("Failed to generate check data for file: " + filePath);

              }
        }
        #endregion

        public void Dispose() {

        
            try {
                //  Try to remove temp file, if there is one.
                if (File.Exists(pathToSig)) { File.Delete(pathToSig); }
            } catch (Exception) { }
        }

    }
}
