/*
 * Runs one backup's upload pipeline as seven background threads joined by queues. Items flow from
 * the caller's filtered queue through a server data check, the upload, an upload-complete call,
 * parent folder creation, and finally a file store or version store call, whose successes are
 * written to the local file_journal and signature tables. The threads share the progress object, a
 * static key cache of content already on the server, an out-of-space flag and the controller's
 * stop and pause signals. Each worker ends once backupIsComplete proves every queue empty while
 * holding every stage lock. The complete thread marked responsibleForBackupComplete then calls
 * setProcessingDone, which reports completion once, signals processingDone and disposes the
 * queues.
 */
using RalraRex.Queues;
using RalraRex.Utilities;
using EvveLio.DataTransfer;
using EvveLio.Request.RequestObjects;
using CyteRix.PersistentDictionary;
using CyteRix.RemoteData.FileManagement;
using Logger = RalraRex.Utilities.Logger;
using VSS;
using CyteRix.InterApp.Remoting.RemotedObjects;
using RalraRex.DatabaseV2;
using RalraRex.RemoteData.Backup;
using BplusDotNet;
using System.Threading;
using System.IO;
using System.Runtime.Remoting;
using System.Data.SQLite;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using CyteRix.InterApp.Remoting;
using RalraRex;
using RalraRex.ResourceLimits;


namespace CyteRix.RemoteData.Backup
{
    /// <summary>
    /// Build it with the backup's queue and settings, then call startProcessing once; callers can
    /// block on processingDone, which is set only after setProcessingDone has reported the final
    /// state.
    /// </summary>
    class AsyncUploadProcessor : IAsyncUploadProcessor
    {
		
		/// <summary>
		/// Two minutes in milliseconds (2 * 60 * 1000 = 120000); processUploads spreads trial
		/// uploads across this span with deliberate sleeps.
		/// </summary>
		private const long TRIAL_TARGET_PROCESS_TIME = 2 * 60 * 1000; //2 mins
		
        internal class PathCheckQueryResultItem
        {
            public string resourceId;
            public string path;
            public PathCheckQueryResultItem(string resourceId, string path)
            {
                this.resourceId = resourceId;
                this.path = path;
            }
        }

        /// <summary>
        /// Boxed and passed through ParameterizedThreadStart so processCompletes can serve both the
        /// new-file and the version stage; it carries that stage's queue, handler, batch size and
        /// lock. Only the stage with responsibleForBackupComplete set stops the backup on
        /// out-of-space and calls setProcessingDone when its loop ends.
        /// </summary>
        private struct CompleteProcessorStartParams
        {
            public DualBufferedQueue<CompleteQueueItem> completeQueue;
            public ProcessCompleteItemHandler completeHandler;
            public int queuePopCount;
            public bool responsibleForBackupComplete;
            public object LOCK_OBJECT;
        }



        /// <summary>
        /// Sends one batch to the server and returns only the items it accepted; storeFiles writes
        /// just those to the local databases, and the handler itself routes the rest to retry or
        /// failure handling.
        /// </summary>
        public delegate List<CompleteQueueItem> ProcessCompleteItemHandler(List<CompleteQueueItem> items, ALTANIXClient client);

        /// <summary>
        /// Input of the pipeline, supplied by the caller; it is not created here, but it still
        /// counts toward allQueuesAreEmpty and is flushed in Dispose.
        /// </summary>
        private DualBufferedQueue<BackupQueueItem> filteredQueue;

        /// <summary>
        /// Items with no usable existing checksum wait here for a batched server lookup of their
        /// content key.
        /// </summary>
        private DualBufferedQueue<DataCheckQueueItem> dataCheckQueue;
        /// <summary>
        /// Filled from populateCheckData, from data checks that found nothing, and from
        /// processUploads' own retries, so items can come back to its tail.
        /// </summary>
        private DualBufferedQueue<UploadQueueItem> uploadQueue;
        /// <summary>
        /// Holds finished transfers until finaliseUploads confirms them with the server in batches.
        /// </summary>
        private DualBufferedQueue<UploadQueueItem> uploadFinaliserQueue;
        /// <summary>
        /// Every item that needs a parent folder resource id passes through here, whether it was
        /// uploaded, found on the server or found in the key cache.
        /// </summary>
        private DualBufferedQueue<FolderCreateQueueItem> folderCreateQueue;
        /// <summary>
        /// New files whose parent folder id is known; drained by the complete thread that uses
        /// storeNewFiles.
        /// </summary>
        private DualBufferedQueue<CompleteQueueItem> completeQueue;
        /// <summary>
        /// Version uploads, whether delta or whole file; fed by the finaliser, folder creation, 412
        /// responses in storeNewFiles and the retry paths in handleCompleteFailure.
        /// </summary>
        private DualBufferedQueue<CompleteQueueItem> versionQueue;

        private Thread populateDataCheckThread;
        private Thread processDataCheckThread;
        private Thread uploadThread;
        private Thread uploadFinaliserThread;
        private Thread processFolderThread;
        private Thread completeThread;
        private Thread completeVersionThread;



        /// <summary>
        /// Static, so every instance in the process shares it; it is re-created in each
        /// constructor. Only the presence of a key matters, since every write stores string.Empty.
        /// Each lookup is wrapped in try/catch, so a failed or missing cache means the key is
        /// treated as not cached.
        /// </summary>
        private static BplusTree keyCacheDictionary;

        /// <summary>
        /// Batch sizes for Pop: dataCheckPop sets what populateCheckData takes from filteredQueue
        /// and dataCheckPopulatePop what processDataChecks takes from dataCheckQueue. The
        /// constructor sets all six to 1 for trials.
        /// </summary>
        private int dataCheckPop = 1;
        private int dataCheckPopulatePop = 100;
        private int uploadFinalizePop = 20;
        private int folderCreatePop = 100;
        private int completePop = 20;
        private int versionPop = 10;



        /// <summary>
        /// Each worker holds its own lock for the whole time between popping a batch and passing it
        /// on, so holding all seven locks at once means no item is in flight between queues;
        /// backupIsComplete relies on this.
        /// </summary>
        private object DATA_CHECK_POPULATE_LOCK = new object();
        private object DATA_CHECK_LOCK = new object();
        private object UPLOAD_LOCK = new object();
        private object UPLOAD_COMPLETE_LOCK = new object();
        private object FOLDER_CREATE_LOCK = new object();
        private object COMPLETE_LOCK = new object();
        private object VERSION_COMPLETE__LOCK = new object();
        /// <summary>
        /// Guards _settingProcessingDone, so the completion report and Dispose run for the first
        /// caller only.
        /// </summary>
        private object PROCESSING_DONE_LOCK = new object();

        private IBackupProgress progress;
        /// <summary>
        /// Totals reported to the server; filesAdded, filesUpdated and foldersAdded are incremented
        /// with Interlocked.Add and read without locking.
        /// </summary>
        private long filesAdded;
        private long filesUpdated;
        private long foldersAdded;

        private bool isTrial;
        private bool usingVss;
        private string backupId;
        private BackupAsync _backupController;
        /// <summary>
        /// Set once under PROCESSING_DONE_LOCK; later calls to setProcessingDone return at once.
        /// </summary>
        bool _settingProcessingDone = false;
        /// <summary>
        /// Set when the server answers 413 for a small item, or a trial limit is reached. Most
        /// worker loops stop on it; processFolderCreation checks only _threadStop, and
        /// processCompletes turns it into a stopBackup call.
        /// </summary>
        bool _outOfSpace = false;
        private ManualResetEvent _processingDone;
        /// <summary>
        /// Chosen in the constructor so every file read in the pipeline goes through the same
        /// accessor, VSS-based or plain.
        /// </summary>
        private IFileAccessor _fileAccessor;
		
		/// <summary>
		/// Environment.TickCount of the last successful progress report and the percent it sent;
		/// together they throttle updateSiteBackupProgressAsync.
		/// </summary>
		private long lastSiteUpdate = 0L;
        private int lastPercentSent = 0;
        /// <summary>
        /// Created on first use by either progress reporting or setProcessingDone, and disposed by
        /// both setProcessingDone and Dispose.
        /// </summary>
        private ALTANIXClient progressClient;
        private Thread siteProgressThread;

        /// <summary>
        /// Creates the six internal queues and chooses the file accessor; no threads start until
        /// startProcessing is called.
        /// </summary>
        public AsyncUploadProcessor(BackupAsync backupController, bool isTrial, DualBufferedQueue<BackupQueueItem> backupQueue, string backupId, bool usingVss, IBackupProgress progress)
        {
            _backupController = backupController;
            _processingDone = new ManualResetEvent(false);
            this.progress = progress;
            this.filteredQueue = backupQueue;
            this.dataCheckQueue = new DualBufferedQueue<DataCheckQueueItem>("dataCheckQueue", 200);
            this.uploadQueue = new DualBufferedQueue<UploadQueueItem>("uploadQueue", 10);
            this.uploadFinaliserQueue = new DualBufferedQueue<UploadQueueItem>("uploadFinaliserQueue", 40);
            this.folderCreateQueue = new DualBufferedQueue<FolderCreateQueueItem>("folderCreateQueue", 100);
            this.completeQueue = new DualBufferedQueue<CompleteQueueItem>("completeQueue", 20);
            this.versionQueue = new DualBufferedQueue<CompleteQueueItem>("completeVersionQueue", 10);
            // Trials take one item per batch at every stage, so progress advances file by file.
            if (isTrial)
            {
                dataCheckPop = 1;
                dataCheckPopulatePop = 1;
                uploadFinalizePop = 1;
                folderCreatePop = 1;
                completePop = 1;
                versionPop = 1;
            }

            this.isTrial = isTrial;
            this.backupId = backupId;
            this.usingVss = usingVss;
            // With VSS the accessor comes from the factory for the backup data set; otherwise
            // StandardFile reads files directly.
            if (usingVss)
            {
                _fileAccessor = FileAccessorFactory.getFileAccessor(DataSet.backup);
            }
            else
            {
                _fileAccessor = new StandardFile();
            }

            //Reset the keyCache with every backup
            try
            {
                // The second argument asks initializeDictionary for a fresh cache. A failure is
                // only logged, which leaves the static field as it was before.
                keyCacheDictionary = PersistentDictionary.PersistentDictionary.initializeDictionary("backupKeyCache", true);
            }
            catch (Exception ex)
            {
                Logger.logException(ex, Logger.LogFile.KEYCACHE);
            }
        }

        /// <summary>
        /// Starts all seven workers at BelowNormal priority as background threads, so they never
        /// keep the process alive alone. An exception stops the remaining starts and is only
        /// logged.
        /// </summary>
        public void startProcessing()
        {
            try
            {

                populateDataCheckThread = new Thread(new ThreadStart(this.populateCheckData));
                populateDataCheckThread.Priority = ThreadPriority.BelowNormal;
                populateDataCheckThread.IsBackground = true;
                populateDataCheckThread.Start();

                processDataCheckThread = new Thread(new ThreadStart(processDataChecks));
                processDataCheckThread.Priority = ThreadPriority.BelowNormal;
                processDataCheckThread.IsBackground = true;
                processDataCheckThread.Start();

                uploadThread = new Thread(new ThreadStart(processUploads));
                uploadThread.Priority = ThreadPriority.BelowNormal;
                uploadThread.IsBackground = true;
                uploadThread.Start();

                uploadFinaliserThread = new Thread(new ThreadStart(finaliseUploads));
                uploadFinaliserThread.Priority = ThreadPriority.BelowNormal;
                uploadFinaliserThread.IsBackground = true;
                uploadFinaliserThread.Start();

                processFolderThread = new Thread(new ThreadStart(processFolderCreation));
                processFolderThread.Priority = ThreadPriority.BelowNormal;
                processFolderThread.IsBackground = true;
                processFolderThread.Start();


                // The new-file complete stage owns the end of the backup: it stops the backup on
                // out-of-space and calls setProcessingDone when its loop exits.
                completeThread = new Thread(new ParameterizedThreadStart(processCompletes));
                completeThread.Priority = ThreadPriority.BelowNormal;
                completeThread.IsBackground = true;
                completeThread.Start(new CompleteProcessorStartParams
                {
                    completeHandler = storeNewFiles,
                    queuePopCount = completePop,
                    completeQueue = completeQueue,
                    responsibleForBackupComplete = true,
                    LOCK_OBJECT = COMPLETE_LOCK
                });

                // responsibleForBackupComplete is left at its default of false, so this version
                // stage exits without stopping the backup or reporting completion.
                completeVersionThread = new Thread(new ParameterizedThreadStart(processCompletes));
                completeVersionThread.Priority = ThreadPriority.BelowNormal;
                completeVersionThread.IsBackground = true;
                completeVersionThread.Start(new CompleteProcessorStartParams
                {
                    completeHandler = storeVersions,
                    queuePopCount = versionPop,
                    completeQueue = versionQueue,
                    LOCK_OBJECT = VERSION_COMPLETE__LOCK
                });
            }
            catch (Exception ex)
            {
                Logger.logException(ex, Logger.LogFile.BACKUP);
            }
        }
		
		public long getFilesAdded()
        {
            return filesAdded;
        }

        public long getFilesUpdated()
        {
            return filesUpdated;
        }

        /// <summary>
        /// First stage: moves items from filteredQueue into either the data check or the upload
        /// queue, creating each DataCheckQueueItem with the shared file accessor.
        /// </summary>
        private void populateCheckData()
        {
            // With VSS, no file is read until VSSFileAccessor.startingDone is signalled; any
            // exception from the wait is ignored and the loop starts anyway.
            if (usingVss)
            {
                try
                {
                    lock (progress)
                    {
                        progress.miscAction = "Waiting for VSS service...";
                    }
                    VSSFileAccessor.startingDone.WaitOne();
                }
                catch (Exception){}
            }
            lock (progress)
            {
                progress.miscAction = "";
            }
            bool canExit = false;
            // The same loop shape is used by each worker: stop on _threadStop (and here on
            // _outOfSpace), wait while paused, and exit only when a previous empty pop is followed
            // by backupIsComplete returning true.
            while (!_backupController._threadStop && !_outOfSpace)
            {
                // _pausingDone blocks while the backup is paused; _threadStop is checked again
                // because a stop can arrive during the wait.
                _backupController._pausingDone.WaitOne();
                if (_backupController._threadStop)
                {
                    break;
                }
                // canExit means the last pop found nothing; the thread then asks backupIsComplete
                // and, if work may still arrive, sleeps 500 ms before polling again.
                if (canExit)
                {
                    if (backupIsComplete())
                    {
                        break;
                    }
                    Thread.Sleep(500);
                }
                // Back-pressure: more than 500 items waiting for data checks pauses this stage for
                // 500 ms before it reads more.
                if (dataCheckQueue.Count > 500)
                {
					Thread.Sleep(500);
                    continue;
                }
                PerformanceMonitor.slowDownThread();
                try
                {
                    lock (DATA_CHECK_POPULATE_LOCK)
                    {
                        // Pop returns an empty list rather than null when nothing is queued, which
                        // is what sets canExit.
                        List<BackupQueueItem> backupQueueItems = filteredQueue.Pop(dataCheckPop);
                        if (backupQueueItems.Count == 0)
                        {
                            canExit = true;
                            continue;
                        }
                        canExit = false;
                        foreach (BackupQueueItem item in backupQueueItems)
                        {
                            DataCheckQueueItem dataCheckItem = new DataCheckQueueItem(item, _fileAccessor);
                            // An item whose existingChecksum is 32 characters long skips the
                            // server data check and goes straight to uploadQueue; any other length
                            // goes through dataCheckQueue.
                            if (dataCheckItem.existingChecksum.Length == 32)
                            {
                                uploadQueue.Add(new UploadQueueItem(dataCheckItem, _fileAccessor));
                            }
                            else
                            {
                                dataCheckQueue.Add(dataCheckItem);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // After a logged failure the loop sleeps 500 ms and continues with the next
                    // batch.
                    Logger.logException(ex, Logger.LogFile.BACKUP);
                    Thread.Sleep(500);
                }
            }
            Logger.logMessage("datacheck populate queue finished processing", Logger.LogFile.BACKUP);
        }


          

        /// <summary>
        /// Second stage: asks the server, in one request per batch, which content keys it already
        /// holds, so found content can skip the transfer. The thread owns its client and disposes
        /// it on exit.
        /// </summary>
        private void processDataChecks()
        {
            ALTANIXClient myClient = new ALTANIXClient(SystemInfo.getResourceDir(), DataSet.backup, true);
            bool canExit = false;
            while (!_backupController._threadStop && !_outOfSpace)
            {
                _backupController._pausingDone.WaitOne();
                if (_backupController._threadStop)
                {
                    break;
                }
                if (canExit)
                {
                    if (backupIsComplete())
                    {
                        break;
                    }
                    Thread.Sleep(500);
                }
                // Pauses only while both the upload and folder-create queues hold more than 500
                // items.
                if (uploadQueue.Count > 500 && folderCreateQueue.Count > 500)
                {
                    Thread.Sleep(500);
                    continue;
                }
                PerformanceMonitor.slowDownThread();
                lock (DATA_CHECK_LOCK)
                {
                    List<DataCheckQueueItem> dataCheckQueueItems = dataCheckQueue.Pop(dataCheckPopulatePop);
                    if (dataCheckQueueItems.Count == 0)
                    {
                        canExit = true;
                        continue;
                    }
                    canExit = false;
                    List<string> datacheckKeys = new List<string>();
                    Dictionary<string, bool> dataCheckResults = new Dictionary<string, bool>();
                    // Trials skip the server lookup: every item in the batch goes to uploadQueue.
                    if (isTrial)
                    {
                        foreach (DataCheckQueueItem item in dataCheckQueueItems)
                        {
                            uploadQueue.Add(new UploadQueueItem(item, _fileAccessor));
                        }
                        continue;
                    }
                    foreach (DataCheckQueueItem item in dataCheckQueueItems)
                    {
                        try
                        {
                            // Builds the request list without duplicates and without keys already
                            // in the cache. If the cache lookup throws, the key is added anyway,
                            // so the server is asked about it.
                            if (!datacheckKeys.Contains(item.key) && !keyCacheDictionary.ContainsKey(item.key))
                            {
                                datacheckKeys.Add(item.key);
                            }
                        }
                        catch (Exception)
                        {
                            datacheckKeys.Add(item.key);
                        }
                    }
                    try
                    {
                        if (datacheckKeys.Count > 0)
                        {
                            // The reply is folded into datakey → found; keys absent from the reply
                            // count as not found below.
                            FileDataCheckResponse checkResult = myClient.fileDataCheck(datacheckKeys);
                            foreach (FileDataCheckResponseItem item in checkResult.check_results)
                            {
                                dataCheckResults[item.datakey] = item.found;
                            }
                        }
                        foreach (DataCheckQueueItem queueItem in dataCheckQueueItems)
                        {
                            bool foundInCache = false;
                            try
                            {
                                foundInCache = keyCacheDictionary.ContainsKey(queueItem.key);
                            }
                            catch (Exception) { }
                            try
                            {
                                // Decision per item: upload only when the server did not report it
                                // found and the cache lacks it. Otherwise the content is already
                                // stored. Example: key missing from dataCheckResults and not
                                // cached → uploadQueue; found true → skip the transfer.
                                if (!dataCheckResults.ContainsKey(queueItem.key) || !dataCheckResults[queueItem.key])
                                {
                                    if (!foundInCache)
                                    {
                                        uploadQueue.Add(new UploadQueueItem(queueItem, _fileAccessor));
                                        continue;
                                    }
                                }
                                try
                                {
                                    // Recording the key lets later items with the same content
                                    // skip both the lookup and the transfer.
                                    keyCacheDictionary[queueItem.key] = string.Empty;
                                }
                                catch (Exception)
                                {
                                }
                                var myQueue = new FolderCreateQueueItem(new UploadQueueItem(queueItem, _fileAccessor), myClient.deviceId);
                                // No bytes will be transferred for this item, so its full upload
                                // share is credited now; processUploads credits bytes through
                                // progress events instead.
                                progress.incrementBytesUploaded(myQueue.uploadQueueItem.getUploadedBytesIncrement(queueItem.size, true));
                                folderCreateQueue.Add(myQueue);
                            }
                            catch (Exception ex)
                            {
                                // Any failure while routing a single item falls back to uploading
                                // that item.
                                Logger.logException(ex, Logger.LogFile.BACKUP);
                                uploadQueue.Add(new UploadQueueItem(queueItem, _fileAccessor));
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // When the check request itself fails, the whole batch falls back to a
                        // normal upload rather than being dropped.
                        Logger.logException(ex, Logger.LogFile.BACKUP);
                        foreach (DataCheckQueueItem queueItem in dataCheckQueueItems)
                        {
                            uploadQueue.Add(new UploadQueueItem(queueItem, _fileAccessor));
                        }
                    }

                }
            }
            Logger.logMessage("datacheck queue finished processing", Logger.LogFile.BACKUP);
            // The client is disposed only after the loop ends, whether by completion, stop or
            // out-of-space.
            myClient.Dispose();

        }



        /// <summary>
        /// Third stage: uploads one item at a time under UPLOAD_LOCK, either the whole file or, for
        /// version uploads, the delta file, then hands the finished item to uploadFinaliserQueue.
        /// </summary>
        private void processUploads()
        {
            ALTANIXClient myClient = new ALTANIXClient(SystemInfo.getResourceDir(), DataSet.backup, true);
            bool canExit = false;
            while (!_backupController._threadStop && !_outOfSpace)
            {
                _backupController._pausingDone.WaitOne();
                if (_backupController._threadStop)
                {
                    break;
                }
                if (canExit)
                {
                    if (backupIsComplete())
                    {
                        break;
                    }
                    Thread.Sleep(500);
                }
                lock (UPLOAD_LOCK)
                {
                    // The no-argument Pop yields a single item or null, unlike the batch Pop used
                    // by the other stages.
                    UploadQueueItem item = uploadQueue.Pop();
                    if (item == null)
                    {
                        canExit = true;
                        continue;
                    }
                    canExit = false;
                    // These fields describe the file in progress; they are cleared after the
                    // attempt, but not on the early continue paths below.
                    progress.currentFilePath = item.filePath;
                    progress.currentFileName = item.fileName;
                    progress.currentFileSize = item.size;
                    progress.currentFileBytesComplete = 0;
                    long uploadSize = 0;
                    string filePath;
                    string key;
                    string checksum;
                    // A version upload sends the delta file, keyed as deltaChecksum + "." +
                    // deltaSighash, with deltaSize as the transfer size.
                    if (item.isVersionUpload)
                    {
                        filePath = item.pathToDelta;
                        key = item.deltaChecksum + "." + item.deltaSighash;
                        checksum = item.deltaChecksum;
                        uploadSize = item.deltaSize;
                    }
                    else
                    {
                        try
                        {
                            //check the file hasn't changed before trying to read
                            if (item.failedUploadAttempts < 3)
                            {
                                FileInfo checkFile = new FileInfo(item.filePath);
                                if (checkFile.LastWriteTime.ToBinary() != item.mtime)
                                {
                                    UploadQueueItem itemNew = new UploadQueueItem(new DataCheckQueueItem(new BackupQueueItem(item.filePath, checkFile.Length, checkFile.LastWriteTime.ToBinary(), item.existingChecksum, item.existingResourceId), _fileAccessor), _fileAccessor);
                                    // The pre-increment bumps the old item's count and copies it
                                    // to the replacement, so repeated changes still reach the
                                    // limit.
                                    itemNew.failedUploadAttempts = ++item.failedUploadAttempts;
                                    progress.incrementBytesTotal(checkFile.Length - item.size);
                                    item.Dispose();
                                    item = itemNew;
                                    uploadQueue.Add(item);
                                    continue;
                                }
                            }
                            else
                            {
                                // From the third recorded attempt on, whether from file changes or
                                // from upload errors, the item is given up: counted as complete
                                // with its size credited as uploaded so progress totals still add
                                // up, then disposed.
                                progress.incrementFilesComplete(1);
                                progress.incrementBytesUploaded(item.size);
                                Logger.logMessage("could not upload file: " + item.filePath + Environment.NewLine + "The file was modified by another process", Logger.LogFile.BACKUP);
                                item.Dispose();
                                continue;
                            }
                        }
                        catch (Exception)
                        {
                            try
                            {
                                progress.incrementFilesComplete(1);
                                progress.incrementBytesUploaded(item.size);
                                Logger.logMessage("failed to generate checksum/sighash data for file: " + item.filePath, Logger.LogFile.BACKUP);
                                item.Dispose();
                                continue;
                            }
                            catch (Exception) { }
                        }
                        filePath = item.filePath;
                        key = item.key;
                        checksum = item.checksum;
                        uploadSize = item.size;

                    }

                    try
                    {
                        // Another item with identical content may have been uploaded earlier in
                        // this backup; for a non-version item a cached key skips the transfer and
                        // goes straight to folder creation, crediting its bytes.
                        if (!item.isVersionUpload && keyCacheDictionary.ContainsKey(key))
                        {
                            progress.incrementBytesUploaded(item.getUploadedBytesIncrement(item.size, true));
                            folderCreateQueue.Add(new FolderCreateQueueItem(item, myClient.deviceId));
                            continue;
                        }
                    }
                    catch (Exception) { }
                   
                    try
                    {
                        // An empty checksum is turned into an exception so the item takes the
                        // normal retry path below.
                        if (string.IsNullOrEmpty(checksum))
                        {
                            throw new Exception("Unable to create checksum");
                        }
                        // The item is passed as the async state so the progress handler and the
                        // finaliser see the same object. Waiting on AsyncWaitHandle keeps one
                        // transfer at a time on this thread; the bucket and multipart flag are
                        // copied for the finaliser's complete call.
                        UploadUtility myUploadUtil = myClient.getMultiPartUploader(filePath, uploadSize, key, checksum);
                        myUploadUtil.UploadProgressChanged += new EventHandler<UploadProgressEventArgs>(uploader_UploadProgressChanged);
                        IAsyncResult result = myUploadUtil.BeginUpload(null, item);
                        result.AsyncWaitHandle.WaitOne();
                        UploadQueueItem item_result = (UploadQueueItem)result.AsyncState;
                        item_result.uploadBucket = myUploadUtil.bucketName;
                        item_result.usedMultiPartUpload = myUploadUtil.usedMultiParts;
                        uploadFinaliserQueue.Add(item_result);
						
						// Trials pad each upload with a sleep so the run spans about two minutes.
						// Example: filesComplete 10 and totalFiles 25 give filesInQueue 15;
						// targetFiles is 30 here, so filesRemained 20 is capped to 15; 120000 / 15
						// * 0.8 = 6400 ms, capped at 4000 * 0.8 = 3200 ms.
						if (isTrial)
                        {
                            try
                            {
                                TimeSpan processTimespan = DateTime.Now - _backupController.backupInitiatedTime;
                                double timeMSElapsed = processTimespan.TotalMilliseconds;
                                double timeMSRemained = TRIAL_TARGET_PROCESS_TIME - timeMSElapsed;
                                if (timeMSRemained > 0)
                                {
                                    long filesInQueue = progress.totalFiles - progress.filesComplete;
                                    long targetFiles = isTrial ? 30 : 200;
                                    long filesRemained = targetFiles - progress.filesComplete;
                                    if (filesRemained > filesInQueue)
                                    {
                                        filesRemained = filesInQueue;
                                    }

                                    double calcDelayMS = TRIAL_TARGET_PROCESS_TIME / ((double)filesRemained) * 0.8;
                                    int delayInt = (int)calcDelayMS;
                                    int maxDelayMS = isTrial ? 4000 : 2000;
                                    maxDelayMS = (int)(maxDelayMS * .8);
                                    if (delayInt > maxDelayMS)
                                    {
                                        delayInt = maxDelayMS;
                                    }
                                    // Negative values are raised to 1 ms before Thread.Sleep is
                                    // called with them.
                                    if (delayInt < 0)
                                    {
                                        //just in case overflow
                                        delayInt = 1;
                                    }


                                    progress.miscAction = "Verifying File Data:";
                                    Thread.Sleep(delayInt);
                                    progress.miscAction = "";
                                }
                            }
                            catch (Exception) { }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Upload failures are retried at the tail of uploadQueue. The count
                        // reaching 3 sends the item to the give-up branch above on its next pop; a
                        // count above 3 here disposes it at once.
                        item.failedUploadAttempts++;
                        Logger.logException(ex, Logger.LogFile.BACKUP);
                        if (item.failedUploadAttempts > 3)
                        {
                            item.Dispose();
                            Logger.logMessage("Upload failed after 3 attempts for file: " + item.filePath, Logger.LogFile.BACKUP);
                        }
                        else
                        {
                            uploadQueue.Add(item);
                        }
                    }
                    progress.currentFilePath = "";
                    progress.currentFileName = "";
                    progress.currentFileSize = 0;
                    progress.currentFileBytesComplete = 0;
                } //end lock
            }
            Logger.logMessage("upload queue finished processing", Logger.LogFile.BACKUP);
            myClient.Dispose();

        }

        /// <summary>
        /// Fourth stage: confirms finished uploads with the server in batches, then sends confirmed
        /// items to folder creation and caches their keys. Delta version uploads bypass the call
        /// and go straight to versionQueue.
        /// </summary>
        private void finaliseUploads()
        {
            ALTANIXClient myClient = new ALTANIXClient(SystemInfo.getResourceDir(), DataSet.backup, true);

            bool canExit = false;
            while (!_backupController._threadStop && !_outOfSpace)
            {
                _backupController._pausingDone.WaitOne();
                if (_backupController._threadStop)
                {
                    break;
                }
                if (canExit)
                {
                    if (backupIsComplete())
                    {
                        break;
                    }
                    Thread.Sleep(500);
                }
                PerformanceMonitor.slowDownThread();
                lock (UPLOAD_COMPLETE_LOCK)
                {
                    List<UploadQueueItem> items = uploadFinaliserQueue.Pop(uploadFinalizePop);
                    if (items.Count == 0)
                    {
                        canExit = true;
                        continue;
                    }
                    canExit = false;
                    Dictionary<string, UploadCompleteResponseItem> result = new Dictionary<string, UploadCompleteResponseItem>();
                    List<UploadCompleteRequestItem> reqItems = new List<UploadCompleteRequestItem>();
                    // Walking backwards lets items.RemoveAt drop handled entries without shifting
                    // the ones still to visit; whatever remains at the end has failed.
                    for (int i = items.Count - 1; i >= 0; i--)
                    {
                        string key = "";
                        long size = 0;
                        string checksum = "";
                        // Delta uploads go straight to the version store with an empty parent
                        // folder id; whole-file version uploads are confirmed like new files.
                        if (items[i].isVersionUpload && !items[i].isWholeFileVersionUpload)
                        {
                            versionQueue.Add(new CompleteQueueItem(new FolderCreateQueueItem(items[i], myClient.deviceId), ""));
                            items.RemoveAt(i);
                            continue;
                        }
                        else
                        {
                            key = items[i].key;
                            size = items[i].size;
                            checksum = items[i].checksum;
                        }

                        // A cached key means this content was already confirmed, so the item moves
                        // on without another request.
                        bool foundInCache = false;
                        try
                        {
                            foundInCache = keyCacheDictionary.ContainsKey(key);
                        }
                        catch (Exception) { }
                        if (foundInCache)
                        {
                            folderCreateQueue.Add(new FolderCreateQueueItem(items[i], myClient.deviceId));
                            items.RemoveAt(i);
                            continue;
                        }

                        // Several items can share one key; the null placeholder makes exactly one
                        // request entry per key and is replaced by the server's answer below.
                        if (!result.ContainsKey(key))
                        {
                            result.Add(key, null);
                            reqItems.Add(new UploadCompleteRequestItem(key, items[i].uploadBucket, size, checksum, items[i].usedMultiPartUpload));
                        }
                    }
                    if (reqItems.Count > 0)
                    {
                        try
                        {
                            UploadCompleteResponse completeResponses = myClient.completeUploads(reqItems);
                            foreach (UploadCompleteResponseItem completeItem in completeResponses.upload_results)
                            {
                                try
                                {
                                    result[completeItem.datakey] = completeItem;
                                }
                                catch (Exception) { }
                            }

                            for (int i = items.Count - 1; i >= 0; i--)
                            {
                                try
                                {
                                    // The lookup uses deltaChecksum + "." + deltaSighash for
                                    // version items and key otherwise; items with no non-null
                                    // answer fall through and stay in the list.
                                    string key = items[i].isVersionUpload ? items[i].deltaChecksum + "." + items[i].deltaSighash : items[i].key;
                                    if (result.ContainsKey(key) && result[key] != null)
                                    {
                                        // Any result other than fail counts as confirmed.
                                        if (result[key].operation_result != OperationResult.fail)
                                        {
                                            folderCreateQueue.Add(new FolderCreateQueueItem(items[i], myClient.deviceId));
                                            items.RemoveAt(i);
                                            try
                                            {
                                                keyCacheDictionary[key] = string.Empty;
                                            }
                                            catch (Exception) { }
                                            continue;
                                        }
                                        else
                                        {
                                            // Code 413 is handled as lack of storage space, as the
                                            // log line states: the item is dropped, and only an
                                            // upload under 512000 bytes sets _outOfSpace to halt
                                            // the pipeline. Example: 300000 bytes → stop; 2000000
                                            // bytes → only that file is skipped.
                                            if (result[key].error.code == 413)
                                            {
                                                long uploadItemSize = (items[i].isVersionUpload && !(items[i].isWholeFileVersionUpload)) ? items[i].deltaSize : items[i].size;
                                                if (uploadItemSize < 512000)
                                                {
                                                    _outOfSpace = true;
                                                }
                                                Logger.logMessage("(" + Converters.autoConvertBytes(items[i].size) + ") Not enough space to backup: " + items[i].filePath, Logger.LogFile.BACKUP);
                                                items.RemoveAt(i);
                                            }
                                        }
                                    }
                                    // Failures with other codes stay in items for
                                    // handleFinaliserFailure.
                                    continue;
                                }
                                catch (Exception) { continue; }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.logException(ex, Logger.LogFile.BACKUP);
                        }
                    }
                    // Also reached when completeUploads threw, in which case every item not
                    // already routed is treated as failed.
                    if (items.Count > 0)
                    {
                        handleFinaliserFailure(items);
                    }
                }

            }
            Logger.logMessage("upload finalizer finished processing", Logger.LogFile.BACKUP);

        }

        /// <summary>
        /// Retries finaliser failures through uploadFinaliserQueue, sharing failedUploadAttempts
        /// with the upload stage. Items already at 3 or more attempts are given up: logged
        /// together, counted as complete, and credited as stored and uploaded so progress totals
        /// still close.
        /// </summary>
        private void handleFinaliserFailure(List<UploadQueueItem> failedItems)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                int countAdded = 0;
                long couldNotStore = 0;
                long couldNotStoreEnt = 0;
                foreach (UploadQueueItem item in failedItems)
                {
                    try
                    {
                        if (item.failedUploadAttempts >= 3)
                        {
                            sb.AppendLine(item.filePath);
                            couldNotStore += item.size;
                            couldNotStoreEnt += item.getUploadedBytesIncrement(item.size, true);
                            countAdded++;
                            item.Dispose();
                        }
                        else
                        {
                            item.failedUploadAttempts++;
                            uploadFinaliserQueue.Add(item);
                        }

                    }
                    catch (Exception ex)
                    {
                        Logger.logException(ex, Logger.LogFile.BACKUP);
                    }
                }

                progress.incrementFilesComplete(countAdded);
                progress.incrementBytesStored(couldNotStore);
                progress.incrementBytesUploaded(couldNotStoreEnt);
                if (sb.Length > 0)
                {
                    Logger.logMessage("Upload complete failed for: " + sb.ToString(), Logger.LogFile.BACKUP);
                }
            }
            catch (Exception ex)
            {
                Logger.logException(ex, Logger.LogFile.BACKUP);
            }
        }

        /// <summary>
        /// Fifth stage: resolves each item's remote parent folder to a resource id, first from the
        /// local file_journal, then by asking the server to create missing folders. Resolved items
        /// go to versionQueue or completeQueue. The loop ends only on stop or completion, not on
        /// _outOfSpace.
        /// </summary>
        private void processFolderCreation()
        {
            var myClient = new ALTANIXClient(SystemInfo.getResourceDir(), DataSet.backup, true);
            bool canExit = false;

            while (!_backupController._threadStop)
            {
                _backupController._pausingDone.WaitOne();
                if (_backupController._threadStop)
                {
                    break;
                }
                if (canExit)
                {
                    if (backupIsComplete())
                    {
                        break;
                    }
                    Thread.Sleep(500);
                }
                PerformanceMonitor.slowDownThread();
                lock (FOLDER_CREATE_LOCK)
                {
                    List<FolderCreateQueueItem> items = folderCreateQueue.Pop(folderCreatePop);
                    if (items.Count == 0)
                    {
                        canExit = true;
                        continue;
                    }
                    canExit = false;
                    // Trailing backslashes are trimmed so "X\" and "X" look up the same folder,
                    // and the dictionary keeps each parent once.
                    Dictionary<string, bool> distinctParentfolder = new Dictionary<string, bool>();
                    foreach (FolderCreateQueueItem queueItem in items)
                    {
                        distinctParentfolder[queueItem.remoteParentPath.TrimEnd('\\')] = true;
                    }
                    List<string> parentPaths = distinctParentfolder.Keys.ToList<string>();
                    // One placeholder per distinct parent; example: three parents give "?, ?, ?".
                    // path || fileName rebuilds a folder's full path so it can be compared with
                    // the parent paths.
                    string pathsingle = string.Join(", ", parentPaths.Select(p => "?").ToArray());
                    string checkQuerySingle = string.Format("SELECT resourceId, path || fileName AS fullPath FROM file_journal where path || fileName in ({0})", pathsingle);
                    {
                        try
                        {
                            using (SQLiteCommand command = StandardQueries.getControllerFromType(DB.file_cache).GetEmptyCommand())
                            {
                                command.CommandText = checkQuerySingle;
                                foreach (string parentPath in parentPaths)
                                {
                                    command.Parameters.Add(new SQLiteParameter() { Value = parentPath });
                                }
                                Dictionary<string, string> folderCheckResults = new Dictionary<string, string>();
                                using (SQLiteDataReader dr = command.ExecuteReader())
                                {
                                    while (dr.Read())
                                    {
                                        // Column 1 is the full path and column 0 the resource id,
                                        // giving full path → resourceId.
                                        folderCheckResults[dr.GetString(1)] = dr.GetString(0);
                                    }
                                }
                                // Items whose parent is already in the journal are routed now with
                                // that resource id; the rest go to the server below.
                                for (int i = (items.Count - 1); i >= 0; i--)
                                {
                                    string path = items[i].remoteParentPath.TrimEnd('\\');
                                    if (folderCheckResults.ContainsKey(path))
                                    {
                                        if (items[i].uploadQueueItem.isVersionUpload)
                                        {
                                            versionQueue.Add(new CompleteQueueItem(items[i], folderCheckResults[path]));
                                        }
                                        else
                                        {
                                            completeQueue.Add(new CompleteQueueItem(items[i], folderCheckResults[path]));
                                        }
                                        items.RemoveAt(i);
                                    }
                                }
                            }
                        }
                        catch (Exception) { }

                        if (items.Count == 0)
                        {
                            continue;
                        }

                        Dictionary<string, FolderCreateRequestItem> gatheredFolders = new Dictionary<string, FolderCreateRequestItem>();
                        for (int i = (items.Count - 1); i >= 0; i--)
                        {

                            // Only the first item for each parent builds a request; later items
                            // with the same parent stay in items and are matched after folders are
                            // created.
                            if (!gatheredFolders.ContainsKey(items[i].parentPath.TrimEnd('\\')))
                            {
                                // nearestKnownFolder returns the deepest known ancestor and the
                                // names beneath it; if that ancestor is the parent itself, the
                                // parent already exists and the item is routed without a request.
                                NearestParentResult nearestResult = myClient.PathUtils.nearestKnownFolder(items[i].uploadQueueItem.filePath, false);
                                if (nearestResult.nearestParentPath == items[i].parentPath.TrimEnd('\\'))
                                {
                                    if (items[i].uploadQueueItem.isVersionUpload)
                                    {
                                        versionQueue.Add(new CompleteQueueItem(items[i], nearestResult.nearestParentResourceId));
                                    }
                                    else
                                    {
                                        completeQueue.Add(new CompleteQueueItem(items[i], nearestResult.nearestParentResourceId));
                                    }
                                    items.RemoveAt(i);
                                    continue;
                                }
                                FolderCreateRequestItem thisItem = new FolderCreateRequestItem(nearestResult.nearestParentPath, new List<SubFolder>());
                                // Child names become one nested chain, stopping at the first empty
                                // name. Example: nearest known folder "C:\A" with children ["B",
                                // "C"] gives A → B → C, so one request creates the whole missing
                                // path.
                                if (nearestResult.nearestParentChildFolders.Length > 0)
                                {
                                    SubFolder lastFolder = null;
                                    foreach (string childFolder in nearestResult.nearestParentChildFolders)
                                    {
                                        if (string.IsNullOrEmpty(childFolder))
                                        {
                                            break;
                                        }
                                        if (lastFolder == null)
                                        {
                                            lastFolder = new SubFolder(childFolder);
                                            thisItem.folders.Add(lastFolder);
                                        }
                                        else
                                        {
                                            SubFolder thisFolder = new SubFolder(childFolder);
                                            lastFolder.folders.Add(thisFolder);
                                            lastFolder = thisFolder;
                                        }
                                    }
                                }
                                gatheredFolders[items[i].parentPath.TrimEnd('\\')] = thisItem;
                                continue;
                            }
                        }

                        if (gatheredFolders.Count == 0)
                        {
                            continue;
                        }


                        try
                        {
                            // An empty or missing paths list is turned into an exception so every
                            // item still here goes to handleFolderFailures.
                            FolderCreateResponse createResult = myClient.createFolders(gatheredFolders.Values.ToList());
                            if (createResult.paths == null || createResult.paths.Count == 0)
                            {
                                throw new Exception("No result items received from folder create");
                            }
                            // Each created folder is written to file_journal inside one
                            // transaction, with an empty hash and zero size and times, so later
                            // batches find it in the local lookup above.
                            using (SQLiteConnection myPathUpdateConn = StandardQueries.getControllerFromType(DB.file_cache).db)
                            {
                                if (myPathUpdateConn.State != System.Data.ConnectionState.Open)
                                {
                                    myPathUpdateConn.Open();
                                }
                                using (SQLiteTransaction myTran = myPathUpdateConn.BeginTransaction())
                                {
                                    using (SQLiteCommand myCommand = myPathUpdateConn.CreateCommand())
                                    {
                                        myCommand.CommandText = "INSERT OR REPLACE INTO [file_journal] ([resourceId], [path], [fileName], [hash], [size], [mtime], [ctime], [servertime]) VALUES (?, ?, ?, ?, ?, ?, ?, ?)";
                                        SQLiteParameter Param1 = new SQLiteParameter();//resourceId
                                        SQLiteParameter Param2 = new SQLiteParameter();//path
                                        SQLiteParameter Param3 = new SQLiteParameter();//fileName
                                        SQLiteParameter Param4 = new SQLiteParameter() { Value = "" };//hash
                                        SQLiteParameter Param5 = new SQLiteParameter() { Value = 0 };//size
                                        SQLiteParameter Param6 = new SQLiteParameter();//mtime
                                        SQLiteParameter Param7 = new SQLiteParameter();//ctime
                                        SQLiteParameter Param8 = new SQLiteParameter() { Value = 0 };//servertime

                                        myCommand.Parameters.Add(Param1);
                                        myCommand.Parameters.Add(Param2);
                                        myCommand.Parameters.Add(Param3);
                                        myCommand.Parameters.Add(Param4);
                                        myCommand.Parameters.Add(Param5);
                                        myCommand.Parameters.Add(Param6);
                                        myCommand.Parameters.Add(Param7);
                                        myCommand.Parameters.Add(Param8);

                                        int finalPathsCount = 0;
                                        foreach (FolderCreateResponseItem item in createResult.paths)
                                        {
                                            if (item.operation_result != OperationResult.fail)
                                            {
                                                // Results other than fail are stored; only those
                                                // that are not nochange count toward foldersAdded.
                                                if (item.operation_result != OperationResult.nochange)
                                                {
                                                    finalPathsCount++;
                                                }
                                                Param1.Value = item.resource_id;
                                                Param2.Value = myClient.PathUtils.getParentPath(item.path);
                                                Param3.Value = item.folder_name;

                                                Param6.Value = 0;
                                                Param7.Value = 0;

                                                myCommand.ExecuteNonQuery();
                                                // Items whose trimmed parent equals the created path
                                                // are routed with its new resource id and removed,
                                                // so what is left has failed.
                                                if (gatheredFolders.ContainsKey(item.path))
                                                {
                                                    for (int i = (items.Count - 1); i >= 0; i--)
                                                    {
                                                        if (item.path == items[i].parentPath.TrimEnd('\\'))
                                                        {
                                                            if (items[i].uploadQueueItem.isVersionUpload)
                                                            {
                                                                versionQueue.Add(new CompleteQueueItem(items[i], item.resource_id));
                                                            }
                                                            else
                                                            {
                                                                completeQueue.Add(new CompleteQueueItem(items[i], item.resource_id));
                                                            }
                                                            items.RemoveAt(i);
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // foldersAdded is increased only after the commit; an
                                        // exception before it leaves the counter unchanged.
                                        myTran.Commit();
                                        Interlocked.Add(ref foldersAdded, finalPathsCount);
                                    } //end using myinsert command
                                } //end using transaction
                            } //end using insert connection
                        }
                        catch (Exception ex)
                        {
                            Logger.logException(ex, Logger.LogFile.BACKUP);
                        }
                        // Items not matched to a created folder, including all of them when the
                        // request or insert threw, are retried or given up.
                        if (items.Count > 0)
                        {
                            handleFolderFailures(items);
                        }
                    }
                }
            }
            Logger.logMessage("finished creating folders", Logger.LogFile.BACKUP);
            myClient.Dispose();

        }

        /// <summary>
        /// Uses its own failedFolderAttempts counter, incremented before the check, so an item is
        /// re-queued after its first three failures and given up on the fourth. Example: count 3 →
        /// 4 → logged, counted as complete and stored, disposed.
        /// </summary>
        private void handleFolderFailures(List<FolderCreateQueueItem> failedFolders)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                int countAdded = 0;
                long couldNotStore = 0;
                long couldNotStoreEnt = 0;
                foreach (FolderCreateQueueItem item in failedFolders)
                {
                    item.failedFolderAttempts++;
                    if (item.failedFolderAttempts > 3)
                    {
                        sb.AppendLine(item.parentPath);
                        couldNotStore += item.uploadQueueItem.size;
                        couldNotStoreEnt += item.uploadQueueItem.getUploadedBytesIncrement(item.uploadQueueItem.size, true);
                        countAdded++;
                        item.Dispose();
                    }
                    else
                    {
                        folderCreateQueue.Add(item);
                    }
                }
                if (sb.Length > 0)
                {
                    Logger.logMessage("Failed to create the following folders after 3 attempts: " + sb.ToString(), Logger.LogFile.BACKUP);
                }
                if (countAdded > 0 || couldNotStore > 0)
                {
                    progress.incrementBytesStored(couldNotStore);
                    progress.incrementFilesComplete(countAdded);
                    progress.incrementBytesUploaded(couldNotStoreEnt);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Shared by both complete threads, which differ only in their start parameters. Unlike the
        /// other stages, _outOfSpace and the trial limit are checked here before pausing, so these
        /// threads turn either condition into a stop.
        /// </summary>
        private void processCompletes(object startParams)
        {
            CompleteProcessorStartParams parsedParams = (CompleteProcessorStartParams)startParams;

            ALTANIXClient myClient = new ALTANIXClient(SystemInfo.getResourceDir(), DataSet.backup, true);

            bool canExit = false;
            while (!_backupController._threadStop)
            {
                // Only the responsible thread calls stopBackup; both threads leave the loop.
                if (_outOfSpace)
                {
                    if (parsedParams.responsibleForBackupComplete)
                    {
                        _backupController.stopBackup();
                    }
                    break;
                }
                // Reaching the trial limit is treated exactly like running out of space.
                if (isTrial && RalraRex.ResourceLimits.ResourceLimits.trialLimitationReached())
                {
                    _outOfSpace = true;
                    if (parsedParams.responsibleForBackupComplete)
                    {
                        _backupController.stopBackup();
                    }
                    break;
                }

                _backupController._pausingDone.WaitOne();
                if (_backupController._threadStop)
                {
                    break;
                }
                if (canExit)
                {
                    if (backupIsComplete())
                    {
                        break;
                    }
                    Thread.Sleep(500);
                }
                lock (parsedParams.LOCK_OBJECT)
                {
                    List<CompleteQueueItem> items = parsedParams.completeQueue.Pop(parsedParams.queuePopCount);
                    if (items.Count == 0)
                    {
                        canExit = true;
                        continue;
                    }
                    canExit = false;
                    // The whole batch, including server call and database writes, runs under this
                    // stage's lock so backupIsComplete cannot see it half done.
                    storeFiles(items, myClient, parsedParams.completeHandler);
                } //end lock
            }
            Logger.logMessage(parsedParams.completeHandler.GetType().Name + " queue finished processing", Logger.LogFile.BACKUP);
            // Reached on every exit, including stop and out-of-space, so completion is reported by
            // the responsible thread in each case.
            if (parsedParams.responsibleForBackupComplete)
            {
                setProcessingDone();
            }
            myClient.Dispose();
        }

        /// <summary>
        /// Runs the handler, then records its successes locally: one file_journal row and one
        /// signature row per item, each table in its own transaction. Progress is credited only
        /// after both commits; any exception is logged and no progress is added for the batch.
        /// </summary>
        private void storeFiles(List<CompleteQueueItem> storeItems, ALTANIXClient client, ProcessCompleteItemHandler handler)
        {
            try
            {
                PerformanceMonitor.slowDownThread();
                List<CompleteQueueItem> successItems = handler(storeItems, client);
                using (SQLiteConnection myInsertConn = StandardQueries.getControllerFromType(DB.file_cache).db)
                {
                    if (myInsertConn.State != System.Data.ConnectionState.Open)
                    {
                        myInsertConn.Open();
                    }
                    using (SQLiteTransaction myInsertTran = myInsertConn.BeginTransaction())
                    {
                        using (SQLiteConnection myDiffSigInsertConn = StandardQueries.getControllerFromType(DB.sig_cache).db)
                        {
                            // A failure to open the signature database is ignored here;
                            // BeginTransaction on it then decides whether the batch goes on.
                            if (myDiffSigInsertConn.State != System.Data.ConnectionState.Open)
                            {
                                try
                                {
                                    myDiffSigInsertConn.Open();
                                }
                                catch (Exception) { }
                            }
                            using (SQLiteTransaction myDiffSigInsertTran = myDiffSigInsertConn.BeginTransaction())
                            {
                                using (SQLiteCommand myJournalCommand = myInsertConn.CreateCommand())
                                using (SQLiteCommand myDifSigCommand = myDiffSigInsertConn.CreateCommand())
                                {
                                    // Param1 (resourceId) and Param3 (hash) are added to both
                                    // commands, so one assignment per item feeds the journal row
                                    // and the signature row.
                                    SQLiteParameter Param1 = new SQLiteParameter();//resourceId
                                    SQLiteParameter Param2 = new SQLiteParameter();//fileName
                                    SQLiteParameter Param3 = new SQLiteParameter();//hash
                                    SQLiteParameter Param4 = new SQLiteParameter();//mtime
                                    SQLiteParameter Param5 = new SQLiteParameter() { Value = 0 };//ctime
                                    SQLiteParameter Param6 = new SQLiteParameter();//path
                                    SQLiteParameter Param7 = new SQLiteParameter() { Value = 0 };//servertime
                                    SQLiteParameter Param8 = new SQLiteParameter();//size
                                    SQLiteParameter Param9 = new SQLiteParameter();//Sig
                                    SQLiteParameter Param10 = new SQLiteParameter();//SigHash
                                    myJournalCommand.CommandText = "INSERT OR REPLACE INTO [file_journal] ([resourceId], [fileName], [hash], [mtime], [ctime], [path], [servertime], [size]) VALUES (?, ?, ?, ?, ?, ?, ?, ?)";
                                    myDifSigCommand.CommandText = "INSERT OR REPLACE INTO [signature] ([resourceId], [hash], [sig], [sigHash]) VALUES (?, ?, ?, ?)";
                                    myJournalCommand.Parameters.Add(Param1);
                                    myJournalCommand.Parameters.Add(Param2);
                                    myJournalCommand.Parameters.Add(Param3);
                                    myJournalCommand.Parameters.Add(Param4);
                                    myJournalCommand.Parameters.Add(Param5);
                                    myJournalCommand.Parameters.Add(Param6);
                                    myJournalCommand.Parameters.Add(Param7);
                                    myJournalCommand.Parameters.Add(Param8);
                                    myDifSigCommand.Parameters.Add(Param1);
                                    myDifSigCommand.Parameters.Add(Param3);
                                    myDifSigCommand.Parameters.Add(Param9);
                                    myDifSigCommand.Parameters.Add(Param10);
                                    Param5.Value = 0;
                                    Param7.Value = 0;
                                    foreach (CompleteQueueItem addItem in successItems)
                                    {
                                        Param1.Value = addItem.folderCreateQueueItem.uploadQueueItem.existingResourceId;
                                        Param2.Value = addItem.folderCreateQueueItem.uploadQueueItem.fileName;
                                        Param3.Value = addItem.folderCreateQueueItem.uploadQueueItem.checksum;
                                        Param4.Value = addItem.folderCreateQueueItem.uploadQueueItem.mtime;
                                        Param6.Value = addItem.folderCreateQueueItem.remoteParentPath;
                                        Param8.Value = addItem.folderCreateQueueItem.uploadQueueItem.size;
                                        // The signature bytes are read from the item's signature
                                        // file through the shared file accessor at insert time.
                                        Param9.Value = FileManager.getByteArrayFromFile(addItem.folderCreateQueueItem.uploadQueueItem.pathToSig, _fileAccessor);
                                        Param10.Value = addItem.folderCreateQueueItem.uploadQueueItem.sighash;
                                        myJournalCommand.ExecuteNonQuery();
                                        myDifSigCommand.ExecuteNonQuery();
                                    }
                                    // The signature transaction commits before the journal one.
                                    myDiffSigInsertTran.Commit();
                                    myInsertTran.Commit();
                                }
                            }
                        }
                    }
                }


                // Bytes stored are whole file sizes; bytes uploaded come from
                // getUploadedBytesIncrement with its second argument true, as in the other
                // crediting paths.
                long progressBytesStored = 0;
                long progressFilesAdded = 0;
                long progressFilesUploaded = 0;
                foreach (CompleteQueueItem item in successItems)
                {
                    progressBytesStored += item.folderCreateQueueItem.uploadQueueItem.size;
                    progressFilesAdded += 1;
                    progressFilesUploaded += item.folderCreateQueueItem.uploadQueueItem.getUploadedBytesIncrement(item.folderCreateQueueItem.uploadQueueItem.size, true);
                    try
                    {
                        item.Dispose();
                    }
                    catch (Exception) { }
                }
                if (progressFilesAdded > 0 || progressBytesStored > 0)
                {
                    progress.incrementFilesComplete(progressFilesAdded);
                    progress.incrementBytesStored(progressBytesStored);
                    progress.incrementBytesUploaded(progressFilesUploaded);
                }
            }
            catch (Exception ex)
            {
                Logger.logException(ex, Logger.LogFile.BACKUP);
            }
        }

        /// <summary>
        /// Sends a batch of new files to commitFileStore. Each request item gets an ikey "a0",
        /// "a1", … that maps the reply back to its queue item; items still in the mapping at the
        /// end have not succeeded and go to handleCompleteFailure.
        /// </summary>
        private List<CompleteQueueItem> storeNewFiles(List<CompleteQueueItem> newFiles, ALTANIXClient client)
        {
            List<CompleteQueueItem> successItems = new List<CompleteQueueItem>();
            List<FileStoreItem> reqItems = new List<FileStoreItem>();
            Dictionary<string, CompleteQueueItem> folderIkeyResultMapping = new Dictionary<string, CompleteQueueItem>();

            int counter = 0;
            foreach (CompleteQueueItem item in newFiles)
            {
                string currentIkey = "a" + counter.ToString();
                UploadQueueItem queueItem = item.folderCreateQueueItem.uploadQueueItem;
                reqItems.Add(new FileStoreItem(currentIkey.ToString(), queueItem.fileName, item.parentFolderId, queueItem.size, queueItem.checksum, queueItem.sighash, backupId, queueItem.filePath));
                folderIkeyResultMapping.Add(currentIkey.ToString(), item);
                counter++;
            }
            try
            {
                FileStoreResponse myResult = client.commitFileStore(reqItems);
                int filesAdded = 0;
                foreach (FileStoreResponseItem fileItem in myResult.files)
                {
                    try
                    {
                        // A 412 reply carries a resource id; the item becomes a whole-file version
                        // upload of that resource and moves to versionQueue instead of failing.
                        if (fileItem.error.code == 412)
                        {
                            CompleteQueueItem queueItem = folderIkeyResultMapping[fileItem.ikey];
                            queueItem.folderCreateQueueItem.uploadQueueItem.isVersionUpload = true;
                            queueItem.folderCreateQueueItem.uploadQueueItem.isWholeFileVersionUpload = true;
                            queueItem.folderCreateQueueItem.uploadQueueItem.existingResourceId = fileItem.resource_id;
                            folderIkeyResultMapping.Remove(fileItem.ikey);
                            versionQueue.Add(queueItem);
                            continue;
                        }
                        // Under 512000 bytes a 413 stops the pipeline and the item is disposed;
                        // larger items fall through, and a fail result leaves them in the mapping
                        // for failure handling.
                        if (fileItem.error.code == 413)
                        {
                            if (folderIkeyResultMapping[fileItem.ikey].folderCreateQueueItem.uploadQueueItem.size < 512000)
                            {
                                _outOfSpace = true;
                                folderIkeyResultMapping[fileItem.ikey].Dispose();
                                folderIkeyResultMapping.Remove(fileItem.ikey);
                                continue;
                            }
                        }

                        // Any result other than fail succeeds; the returned resource id is stored
                        // on the item so storeFiles writes it to the journal.
                        if (fileItem.operation_result != OperationResult.fail)
                        {
                            if (fileItem.operation_result != OperationResult.nochange)
                            {
                                filesAdded++;
                            }
                            CompleteQueueItem queueItem = folderIkeyResultMapping[fileItem.ikey];
                            folderIkeyResultMapping.Remove(fileItem.ikey);
                            queueItem.folderCreateQueueItem.uploadQueueItem.existingResourceId = fileItem.resource_id;
                            successItems.Add(queueItem);
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.logException(ex, Logger.LogFile.BACKUP);
                    }
                }
                // Only results other than nochange add to filesAdded.
                Interlocked.Add(ref this.filesAdded, filesAdded);
            }
            catch (Exception ex)
            {
                Logger.logException(ex, Logger.LogFile.BACKUP);
            }
            // Includes items with failed results, items missing from the reply, and the whole
            // batch when commitFileStore threw.
            List<CompleteQueueItem> failed = new List<CompleteQueueItem>();
            foreach (KeyValuePair<string, CompleteQueueItem> pair in folderIkeyResultMapping)
            {
                failed.Add(pair.Value);
            }
            handleCompleteFailure(failed);
            return successItems;
        }

        /// <summary>
        /// Commits version uploads with commitFileDeltaStore, using the same ikey mapping as
        /// storeNewFiles. The delta flag is the inverse of isWholeFileVersionUpload, and both the
        /// delta and the existing checksum and sighash are sent so the server can match the
        /// previous version.
        /// </summary>
        private List<CompleteQueueItem> storeVersions(List<CompleteQueueItem> deltaFiles, ALTANIXClient client)
        {
            List<CompleteQueueItem> successItems = new List<CompleteQueueItem>();
            List<FileStoreVersionRequestItem> reqItems = new List<FileStoreVersionRequestItem>();
            Dictionary<string, CompleteQueueItem> folderIkeyResultMapping = new Dictionary<string, CompleteQueueItem>();

            int counter = 0;
            foreach (CompleteQueueItem item in deltaFiles)
            {
                string currentIkey = "a" + counter.ToString();
                UploadQueueItem queueItem = item.folderCreateQueueItem.uploadQueueItem;
                reqItems.Add(new FileStoreVersionRequestItem(currentIkey.ToString(),
                                                             queueItem.existingResourceId,
                                                             (queueItem.isWholeFileVersionUpload == false),
                                                             queueItem.deltaChecksum,
                                                             queueItem.deltaSighash,
                                                             queueItem.existingChecksum,
                                                             queueItem.existingSighash,
                                                             queueItem.size,
                                                             queueItem.checksum,
                                                             queueItem.sighash,
                                                             backupId,
                                                             queueItem.uploadBucket));

                folderIkeyResultMapping.Add(currentIkey.ToString(), item);
                counter++;
            }
            try
            {
                FileStoreVersionResponse myResult = client.commitFileDeltaStore(reqItems);
                int filesAdded = 0;
                foreach (FileStoreVersionResponseItem fileItem in myResult.files)
                {
                    try
                    {
                        
                        if (fileItem.error.code == 413)
                        {
                            //hmm, it's probably a delta upload, lets see
                            
                            UploadQueueItem item = folderIkeyResultMapping[fileItem.ikey].folderCreateQueueItem.uploadQueueItem;
                            long uploadSize = (item.isVersionUpload && !(item.isWholeFileVersionUpload)) ? item.deltaSize : item.size;
                            // Here the threshold is 51200 bytes, measured on the delta size for
                            // delta uploads; example: a 40000-byte delta → stop and dispose, a
                            // 60000-byte one → left for the fail check.
                            if (uploadSize < 51200)
                            {
                                _outOfSpace = true;

                                folderIkeyResultMapping[fileItem.ikey].Dispose();
                                folderIkeyResultMapping.Remove(fileItem.ikey);
                                continue;
                            }
                        }


                        if (fileItem.operation_result != OperationResult.fail)
                        {
                            if (fileItem.operation_result != OperationResult.nochange)
                            {
                                filesAdded++;
                            }
                            CompleteQueueItem queueItem = folderIkeyResultMapping[fileItem.ikey];
                            folderIkeyResultMapping.Remove(fileItem.ikey);
                            queueItem.folderCreateQueueItem.uploadQueueItem.existingResourceId = fileItem.resource_id;
                            successItems.Add(queueItem);
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.logException(ex, Logger.LogFile.BACKUP);
                    }
                }
                // Successful version commits count toward filesUpdated, not filesAdded.
                Interlocked.Add(ref filesUpdated, filesAdded);
            }
            catch (Exception ex)
            {
                Logger.logException(ex, Logger.LogFile.BACKUP);
            }
            // Items that did not succeed, other than those disposed under 413, are passed to
            // failure handling.
            handleCompleteFailure(folderIkeyResultMapping.Values.ToList());
            return successItems;
        }

        /// <summary>
        /// True only once queueing and queue analysis are done and no queue holds anything. Because
        /// a worker holds its lock while items are popped but not yet passed on, empty queues alone
        /// are not enough; the check is repeated while holding all seven locks.
        /// </summary>
        private bool backupIsComplete()
        {
            if (!_backupController._queueingDone || !progress.queueAnalysisComplete)
            {
                return false;
            }
            if (!allQueuesAreEmpty())
            {
                return false;
            }
            bool gotLock_DataCheckLock = false;
            bool gotLock_DataCheckPopLock = false;
            bool gotLock_UploadLock = false;
            bool gotLock_UploadCompleteLock = false;
            bool gotLock_FolderCreateLock = false;
            bool gotLock_CompleteLock = false;
            bool gotLock_VersionCompleteLock = false;
            try
            {
                try
                {
                    // Each lock is tried for 1 ms and only if the previous one was taken, so a
                    // busy stage makes the call return false quickly instead of blocking; the
                    // caller's loop polls again after 500 ms.
                    Monitor.TryEnter(DATA_CHECK_LOCK, 1, ref gotLock_DataCheckLock);
                    if (gotLock_DataCheckLock == true)
                    {
                        Monitor.TryEnter(DATA_CHECK_POPULATE_LOCK, 1, ref gotLock_DataCheckPopLock);
                    }
                    if (gotLock_DataCheckPopLock == true)
                    {
                        Monitor.TryEnter(UPLOAD_LOCK, 1, ref gotLock_UploadLock);
                    }
                    if (gotLock_UploadLock == true)
                    {
                        Monitor.TryEnter(UPLOAD_COMPLETE_LOCK, 1, ref gotLock_UploadCompleteLock);
                    }
                    if (gotLock_UploadCompleteLock == true)
                    {
                        Monitor.TryEnter(FOLDER_CREATE_LOCK, 1, ref gotLock_FolderCreateLock);
                    }
                    if (gotLock_FolderCreateLock == true)
                    {
                        Monitor.TryEnter(VERSION_COMPLETE__LOCK, 1, ref gotLock_VersionCompleteLock);
                    }
                    if (gotLock_VersionCompleteLock == true)
                    {
                        Monitor.TryEnter(COMPLETE_LOCK, 1, ref gotLock_CompleteLock);
                    }

                    if (gotLock_CompleteLock == true)
                    {
                        // With all locks held, no stage is between pop and add, so empty queues
                        // mean the backup is finished.
                        if (allQueuesAreEmpty())
                        {
                            // Any worker can get here first; setProcessingDone ignores every call
                            // after the first.
                            setProcessingDone();
                            return true;
                        }
                    }
                }
                catch (Exception) { }
            }
            finally
            {
                // Only locks actually taken are released, so a chain that stopped part way leaves
                // the others untouched.
                if (gotLock_DataCheckLock == true) Monitor.Exit(DATA_CHECK_LOCK);
                if (gotLock_DataCheckPopLock == true) Monitor.Exit(DATA_CHECK_POPULATE_LOCK);
                if (gotLock_UploadLock == true) Monitor.Exit(UPLOAD_LOCK);
                if (gotLock_UploadCompleteLock == true) Monitor.Exit(UPLOAD_COMPLETE_LOCK);
                if (gotLock_FolderCreateLock == true) Monitor.Exit(FOLDER_CREATE_LOCK);
                if (gotLock_CompleteLock == true) Monitor.Exit(COMPLETE_LOCK);
                if (gotLock_VersionCompleteLock == true) Monitor.Exit(VERSION_COMPLETE__LOCK);
            }
            return false;
        }

        /// <summary>
        /// Counts all seven queues, including the caller's filteredQueue, so items still being
        /// queued keep the backup open.
        /// </summary>
        private bool allQueuesAreEmpty()
        {
            if (completeQueue.Count == 0 &&
                uploadFinaliserQueue.Count == 0 &&
                uploadQueue.Count == 0 &&
                folderCreateQueue.Count == 0 &&
                dataCheckQueue.Count == 0 &&
                filteredQueue.Count == 0 &&
                versionQueue.Count == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Retries store failures with failedCompleteCount. Below 3 the count is bumped and the
        /// item re-queued by kind. At 3, a delta version upload gets one more round as a whole-file
        /// version with the count reset to 0; anything else is logged, counted as complete and
        /// stored, and disposed.
        /// </summary>
        private void handleCompleteFailure(List<CompleteQueueItem> failed)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                int countAdded = 0;
                long couldNotStore = 0;
                long couldNotStoreEnt = 0;
                foreach (CompleteQueueItem item in failed)
                {
                    try
                    {
                        if (item.failedCompleteCount >= 3)
                        {
                            //if it's a failed version upload, trying again with the whole file rather than deltas
                            if (item.folderCreateQueueItem.uploadQueueItem.isVersionUpload && !(item.folderCreateQueueItem.uploadQueueItem.isWholeFileVersionUpload))
                            {
                                item.folderCreateQueueItem.uploadQueueItem.isWholeFileVersionUpload = true;
                                item.failedCompleteCount = 0;
                                versionQueue.Add(item);
                            }
                            else
                            {
                                sb.AppendLine(item.folderCreateQueueItem.uploadQueueItem.filePath);
                                couldNotStore += item.folderCreateQueueItem.uploadQueueItem.size;
                                couldNotStoreEnt += item.folderCreateQueueItem.uploadQueueItem.getUploadedBytesIncrement(item.folderCreateQueueItem.uploadQueueItem.size, true);
                                countAdded++;
                                item.Dispose();
                            }

                        }
                        else
                        {
                            item.failedCompleteCount++;
                            if (item.folderCreateQueueItem.uploadQueueItem.isVersionUpload)
                            {
                                versionQueue.Add(item);
                            }
                            else
                            {
                                completeQueue.Add(item);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.logException(ex, Logger.LogFile.BACKUP);
                    }
                }
                if (sb.Length > 0)
                {
                    Logger.logMessage("the following files failed to complete after 3 attempts: " + Environment.NewLine + sb.ToString(), Logger.LogFile.BACKUP);
                }
                progress.incrementFilesComplete(countAdded);
                progress.incrementBytesStored(couldNotStore);
                progress.incrementBytesUploaded(couldNotStoreEnt);
            }
            catch (Exception ex)
            {
                Logger.logException(ex, Logger.LogFile.BACKUP);
            }
        }

        /// <summary>
        /// Upload progress events carry the UploadQueueItem as userState. For a delta upload,
        /// transferred bytes are scaled to the whole file; example: size 10000, deltaSize 1000, 500
        /// delta bytes sent → 5000.
        /// </summary>
        void uploader_UploadProgressChanged(object sender, UploadProgressEventArgs e)
        {
            try
            {
                UploadQueueItem item = (UploadQueueItem)e.userState;
                if (item.isVersionUpload && !(item.isWholeFileVersionUpload))
                {
                    //find the transferred bytes of the whole file BEFORE calculating the increment
                    long transferredBytes = (long)(e.transferred * ((double)item.size / item.deltaSize));
                    progress.currentFileBytesComplete = transferredBytes;
                    progress.incrementBytesUploaded(item.getUploadedBytesIncrement(transferredBytes, false));
                }
                else
                {
                    progress.currentFileBytesComplete = e.transferred;
                    progress.incrementBytesUploaded(item.getUploadedBytesIncrement(e.transferred, false));
                }
            }
            catch (Exception) { }

            // Outside the try, so the AbortUploadException reaches the uploader when the backup is
            // stopping.
            if (_backupController._threadStop)
            {
                throw new AbortUploadException();
            }
        }

        /// <summary>
        /// Runs once: reports the backup as completed at 100 percent with the final counters (plus
        /// a debug event for trials), disposes the progress client, signals processingDone and
        /// disposes the processor. Every reporting error is swallowed so the signal is still set.
        /// </summary>
        public void setProcessingDone() 
        {
            lock (PROCESSING_DONE_LOCK)
            {
                if (_settingProcessingDone)
                {
                    return;
                }
                _settingProcessingDone = true;
            }

            if (progressClient == null)
            {
                progressClient = new ALTANIXClient(SystemInfo.getResourceDir(), DataSet.backup, true);
            }
            try
            {
				try
                {
				    //Log trial backup complete
				    if (isTrial)
				    {
				        try
				        {
				            List<DeviceDebugListItem> items = new List<DeviceDebugListItem>();
				            items.Add(new DeviceDebugListItem("app_backup_complete", DateTime.Now, ""));
				            progressClient.sendDeviceDebug(items);
				        }
				        catch (Exception){}
				    }
					progressClient.setBackupState(backupId, BackupStatus.completed, 100, null, filesAdded, filesUpdated, foldersAdded, 0);
				}
				catch {}
            }
			finally
			{
				try
                {
					progressClient.Dispose();
				}
                catch {}
			}
			
            _processingDone.Set();
            try
            {
                Dispose();
            }
            catch (Exception) { }
        }
		
		/// <summary>
		/// Waiters block on this event until setProcessingDone sets it; assigning a new event
		/// replaces the one that will be signalled.
		/// </summary>
		public ManualResetEvent processingDone
        {
            set { _processingDone = value; }
            get { return _processingDone; }
        }
		
		/// <summary>
		/// Calls flushAllQueues on every queue, including the caller's filteredQueue, then disposes
		/// the progress client.
		/// </summary>
		public void Dispose()
        {
            uploadQueue.flushAllQueues();
            completeQueue.flushAllQueues();
            versionQueue.flushAllQueues();
            dataCheckQueue.flushAllQueues();
            folderCreateQueue.flushAllQueues();
            uploadFinaliserQueue.flushAllQueues();
            filteredQueue.flushAllQueues();
            progressClient.Dispose();
        }
		
		/// <summary>
		/// Starts a background send only when over 2000 ms have passed and no earlier send is still
		/// running. Casting the TickCount difference to uint keeps the elapsed time positive after
		/// TickCount wraps. The percent is totalPercent times 100, rounded; example: 0.4567 → 46.
		/// </summary>
		public void updateSiteBackupProgressAsync(IBackupProgress progress)
        {
            //send backup progress at most every 2 seconds
            
            long length = (uint)(Environment.TickCount - lastSiteUpdate);
            if (length > 2000L)
            {
                try
                {
                    if (siteProgressThread != null && siteProgressThread.IsAlive)
                    {
                        return;
                    }
                    siteProgressThread = new Thread(updateSiteBackupProgress);
                    siteProgressThread.IsBackground = true;
                    siteProgressThread.Start((int)Math.Round(progress.totalPercent * 100f));
                }
                catch (Exception) { }
            }            
        }

        /// <summary>
        /// Sends the percent only if it is higher than the last one sent; lastSiteUpdate and
        /// lastPercentSent change only after a successful call, so a failed send is tried again on
        /// a later update.
        /// </summary>
        private void updateSiteBackupProgress(object arg)
        {
            int int32OfArg = (int)arg;
            if (progressClient == null)
            {
                progressClient = new ALTANIXClient(SystemInfo.getResourceDir(), DataSet.backup, true);
            }
            if (int32OfArg > lastPercentSent)
            {
                try
                {
                    progressClient.setBackupState(backupId, BackupStatus.initiated, int32OfArg, null, filesAdded, filesUpdated, foldersAdded, 0);
                    lastSiteUpdate = Environment.TickCount;
                    lastPercentSent = int32OfArg;
                }
                catch (Exception) { }
            }
        }
    }
}
