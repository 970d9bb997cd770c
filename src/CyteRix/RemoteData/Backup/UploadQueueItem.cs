/*
 * Prepares a checked file for upload and, when the existing checksum allows it, tries to send only
 * a delta. The constructor loads a stored signature from the signature cache database, builds a
 * delta file against it and hashes it. On success the item becomes a version upload that owns the
 * delta file; otherwise it falls back to a whole-file upload and its temporary files are removed.
 * getUploadedBytesIncrement turns cumulative progress reports into per-call increments that never
 * sum past the file size.
 */
using System;
using System.Runtime.InteropServices;
using EvveLio.DataTransfer;
using VSS;
using RalraRex;
using RalraRex.DatabaseV2;
using System.IO;

namespace CyteRix.RemoteData.Backup {
    [ComVisible(false)]
    public class UploadQueueItem : DataCheckQueueItem, IDisposable {
        public string fileName;
        public string existingSighash;
        public string deltaChecksum;
        public string deltaSighash;
        public string pathToDelta;
        public long deltaSize = 0;
        public bool isVersionUpload = false;
        public bool isWholeFileVersionUpload = false;
        public bool usedMultiPartUpload = false;
        public int failedUploadAttempts = 0;
        public string uploadBucket;
        /// <summary>
        /// Bytes already reported through getUploadedBytesIncrement; read and changed only while
        /// holding the lock on this item.
        /// </summary>
        public long progressBytesCommitted = 0;

        #region getUploadedBytesIncrement
        /// <summary>
        /// Example with size 1000: with 400 committed, a report of 700 returns 300; a later report
        /// of 1200 is capped to the 300 left and returns 300; any further call returns 0. Reports
        /// at or below the committed total also return 0, so progress never goes backwards.
        /// </summary>
        public long getUploadedBytesIncrement(long totalBytesComplete, bool ignoreDelta) {

            lock (this) {

                long bytesRemaining = (size - progressBytesCommitted);
                if (bytesRemaining <= 0) { return 0; }

                long bytesToAdd = (totalBytesComplete - progressBytesCommitted);
                if (bytesToAdd <= 0) { return 0; }

                if (bytesToAdd > 0 && bytesToAdd <= bytesRemaining) {
                    progressBytesCommitted += bytesToAdd;
                    return bytesToAdd;
                }

                progressBytesCommitted += bytesRemaining;
                return bytesRemaining;
            }
        }
        #endregion

        #region Constructors
        public UploadQueueItem() { }

        public UploadQueueItem(DataCheckQueueItem dataCheckItem, IFileAccessor fileAccessor)
            : this(fileAccessor,
                   dataCheckItem.filePath,
                   dataCheckItem.size,
                   dataCheckItem.mtime,
                   dataCheckItem.checksum,
                dataCheckItem.sighash, dataCheckItem.pathToSig, dataCheckItem.existingChecksum, dataCheckItem.existingResourceId) { }

        public UploadQueueItem(IFileAccessor fileAccessor, string filePath,
                               long size,
                               long mtime,
                               string checksum,
                               string sighash,
                               string pathToSig,
                               string existingChecksum,
                               string existingResourceId) : 
            base(filePath, size, mtime, checksum, sighash, pathToSig, existingChecksum, existingResourceId)
        {

            // Only an existing checksum of exactly 32 characters, the length of an MD5 hex string,
            // leads to a delta attempt; any other length goes straight to a whole-file upload.
            if (existingChecksum.Length == 32)
            {
                string existingSignaturePath = "";
                string pathToDeltaFile = "";
                try {


                    // Reads the signature record keyed by the existing resource id; an exception
                    // anywhere in this block is swallowed and leaves isVersionUpload false.
                    RalraRex.DataController dataController = RalraRex.DatabaseV2.StandardQueries.getControllerFromType(RalraRex.DatabaseV2.DB.sig_cache);
                    RalraRex.DatabaseV2.signature sig = new RalraRex.DatabaseV2.signature { resourceId = existingResourceId };
                    sig.Load(dataController);

                    existingSighash = sig.sigHash;

                    pathToDeltaFile = JahDiff.getDeltaFile(filePath, sig.sig, fileAccessor);
                    deltaChecksum = FileManager.getMD5FromFile(pathToDeltaFile, fileAccessor);
                    existingSignaturePath = JahDiff.getFileSignaturePath(pathToDeltaFile, fileAccessor);
                    deltaSighash = FileManager.getMD5FromFile(existingSignaturePath, fileAccessor);
                    deltaSize = new FileInfo(pathToDeltaFile).Length;

                    //  fileInfo / null hashes can only be success or failure
                    if (!string.IsNullOrEmpty(pathToDeltaFile) &&
                        !string.IsNullOrEmpty(deltaChecksum) &&
                        !string.IsNullOrEmpty(deltaSighash)) {
                        isVersionUpload = true;
                        pathToDelta = pathToDeltaFile;

                    } else {
                        deltaChecksum = deltaSighash = pathToDelta = "";
                        isVersionUpload = false;
                    }
                } catch (Exception) { }

                finally {

                    //  Delete tmp.sig file
                    if (!string.IsNullOrEmpty(existingSignaturePath)) { File.Delete(existingSignaturePath); }
                    //  Delete a delta file that is not used
                    if (!isVersionUpload && !string.IsNullOrEmpty(pathToDeltaFile)) { File.Delete(pathToDeltaFile); }
                }
            }

            fileName = Path.GetFileName(filePath);

        }
        #endregion


        /// <summary>
        /// Hides the base Dispose rather than overriding it, so it runs only when called through an
        /// UploadQueueItem reference, as FolderCreateQueueItem does; it removes the signature file
        /// first, then the delta file when this item owns one.
        /// </summary>
        public new void Dispose() {

            base.Dispose();

            try {
                //  Try to remove tempFile, if there is one.
                if (isVersionUpload && File.Exists(pathToDelta)) { File.Delete(pathToDelta); }
            } catch (Exception) { }
        }

    }
}
