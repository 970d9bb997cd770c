/*
 * Runs a backup on two background threads that share queues and flags. The backup thread walks
 * local drives and network shares and filters each file by size, check state and filter rules. It
 * adds the files that pass to a filter queue. The analysis thread pops chunks from that queue and
 * looks each path up in the local file_journal table. It forwards only the files that are
 * unrecorded or whose mtime differs to a backup queue, which an AsyncUploadProcessor drains.
 * Pausing resets _pausingDone and stopping sets _threadStop; the backup thread then waits on the
 * processor's processingDone before it records the backup time and cleans up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.IO;
using RalraRex.RemoteData.FileManagement;
using RalraRex.Models;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using CyteRix.InterApp.Remoting.RemotedObjects;
using CyteRix.InterApp.Remoting;
using System.Threading;
using System.Collections.Concurrent;
using System.Management;
using RalraRex.DatabaseV2;
using System.Security.Permissions;
using RalraRex.Queues;
using CyteRix.RemoteData.Backup;
using System.Data.SQLite;
using EvveLio.DataTransfer;
using EvveLio.Request.RequestObjects;
using RalraRex.Utilities;
using CyteRix.Models;
using VSS;

namespace RalraRex.RemoteData.Backup
{
    // contains a thread that dequeues stuff from backup queues and sends it to the server
    [ComVisible(false)]
    public class BackupAsync
    {   
        const long MAX_MASS_INIT_BYTES = 524288;
        /// <summary>
        /// Caps the files a trial account queues (checked against progress.totalFiles) and also the
        /// size of the risk-file batch sent after queueing.
        /// </summary>
        const long TRIAL_QUEUE_MAX_FILES = 1000;
        const int QUERY_CHUNK_SIZE = 917; //SQLITE_MAX_COMPOUND_SELECT

        /// <summary>
        /// Loaded only for non-drag-drop backups; FileIteratorHandler and folderGoNoGo read it, so
        /// it must be set before queueDirFiles2 runs.
        /// </summary>
        FileBrowserStatePersistence _statePersistence;
        Thread _backupThread;
        /// <summary>
        /// Set means running and reset means paused; the file iterator and the analysis loop block
        /// on it, and stopBackup sets it so a paused thread can wake and see the stop flag.
        /// </summary>
        public ManualResetEvent _pausingDone;

        /// <summary>
        /// Stop request read by the iterator (passed by ref) and by the analysis loop; startBackup
        /// clears it again once it has acted on it.
        /// </summary>
        public bool _threadStop;
        DateTime _lastSpaceNotifyTime;
        BackupFilterConfiguration _backupFilter;

        /// <summary>
        /// Gate for addQueueItem: closed by runBackup before each start and opened by startBackup
        /// only after both queues are recreated.
        /// </summary>
        ManualResetEvent _filterQueueReady;
        /// <summary>
        /// Raw candidates from the iterator or from addQueueItem; analyseQueue is its only
        /// consumer.
        /// </summary>
        DualBufferedQueue<BackupQueueItem> _filterQueueZipper;
        /// <summary>
        /// Items that survived the journal comparison, handed to the upload processor.
        /// </summary>
        DualBufferedQueue<BackupQueueItem> _backupQueueZipper;

        public bool isPaused
        {
            get
            {
                // WaitOne(0) polls without blocking; a reset event returns false, which reads here
                // as paused.
                return !_pausingDone.WaitOne(0);
            }
        }

        /// <summary>
        /// Trial-only list of names of files skipped as too large, capped at 20 entries and joined
        /// into the summary string at the end of startBackup.
        /// </summary>
        List<string> nickbFailFiles;
        /// <summary>
        /// Static, so recreating it in startBackup replaces the list for every instance; its
        /// entries supply name, size and resource id to the trial summary.
        /// </summary>
        public static volatile List<BackupQueueItem> nickbSuccessFiles;

        bool _isTrial;
        /// <summary>
        /// Running byte total of files queued for a trial account; queueing stops once it reaches
        /// 30 MB.
        /// </summary>
        long trialQueueSize = 0;
        /// <summary>
        /// Trial-only copy of every queued item, recreated by each runBackup call; at most
        /// TRIAL_QUEUE_MAX_FILES of them are sent by sendRiskFiles.
        /// </summary>
        List<BackupQueueItem> riskFilesQueue;

        IBackupProgress progress;
        IBackupProgressReporter progressReporter;

        public BackupAsync(IBackupProgressReporter progressReporter, IBackupProgress progress)
        {
            this.progressReporter = progressReporter;
            this.progress = progress;

            _lastSpaceNotifyTime = DateTime.Now.AddSeconds(-10);
            // The pause event starts signalled so a new instance runs unpaused, while the
            // filter-queue gate starts closed until queues exist.
            _pausingDone = new ManualResetEvent(true);
            _filterQueueReady = new ManualResetEvent(false);
        }

        // spawns a thread to run the backup
        public RunBackupReturnCode runBackup(bool dragDropBackup)
        {
            // Only one backup thread per instance; a second call while it is alive returns
            // ALREADY_RUNNING without touching any state.
            if (_backupThread != null && _backupThread.IsAlive)
            {
                Logger.logMessage("backup thread already running - Aborting", Logger.LogFile.BACKUP);
                return RunBackupReturnCode.ALREADY_RUNNING;
            }

            // Both are assigned before the license check, so they change even when the call then
            // returns LICENCE_ERROR.
            _dragDropBackup = dragDropBackup;
            riskFilesQueue = new List<BackupQueueItem>();

            if (RalraRex.ResourceLimits.ResourceLimits.backupLicenseCheck() == false)
            {
                Logger.logMessage("not starting backup - license error", Logger.LogFile.BACKUP);
                return RunBackupReturnCode.LICENCE_ERROR; //no modal dialog in this process            
            }

            Logger.logMessage("starting backup thread", Logger.LogFile.BACKUP);
            // A background thread does not keep the process alive on exit, and below-normal
            // priority keeps scanning from competing with foreground work.
            _backupThread = new Thread(startBackup);
            _backupThread.Name = "BackupThread";
            _backupThread.IsBackground = true;
            _backupThread.Priority = ThreadPriority.BelowNormal;

            try
            {                
                // Cleared before Start so the analysis loop does not see the done flag from the
                // previous run, and so addQueueItem blocks until the new queues exist.
                _queueingDone = false;
                _filterQueueReady.Reset();

                _backupThread.Start();
                return RunBackupReturnCode.OK;
            }
            catch (Exception e)
            {   
                Logger.logException(e, Logger.LogFile.BACKUP);                
                // Any failure to start the thread is logged and reported to the caller as
                // ALREADY_RUNNING.
                return RunBackupReturnCode.ALREADY_RUNNING;
            }        
        }

        public bool isRunning()
        {
            if (_backupThread != null && _backupThread.IsAlive == true)
            {
                return true;
            }
            return false;
        }

        public void pauseBackup()
        {
            // The reporter is told first, then the event is reset, so the iterator and the
            // analysis loop block at their next wait.
            if (isRunning())
            {                
                progressReporter.signalBackupPaused(this);
                _pausingDone.Reset();
            }
        }

        public void stopBackup()
        {            
            if (isRunning())
            {
                try
                {
                   
                    // Order matters: the flag is set first, then the processor is told to finish
                    // (which releases startBackup's wait on processingDone), then the pause event
                    // is set so threads blocked while paused wake and see the flag.
                    _threadStop = true;
                    processor.setProcessingDone();
                    _pausingDone.Set();

                    progressReporter.signalBackupStopped(this);
                }
                catch (Exception e)
                {
                }
                
            }
        }

        public void resumeBackup()
        {            
            // The event is set even when no thread runs, so a later run starts unpaused; the
            // persisted manual-pause state is cleared only for a live backup.
            _pausingDone.Set();
            if (isRunning())
            {                
                progressReporter.signalBackupRunning(this);
                KVStore.SetValue(KVStore.KVKey.ManualPauseState, (false).ToString());
            }
        }

        /// <summary>
        /// Analysis thread; addQueueItem starts a new one when this one has finished.
        /// </summary>
        Thread _analyseThread;
        /// <summary>
        /// Volatile because the backup thread writes it and the analysis thread reads it; the
        /// analysis loop ends once this is true and the filter queue is empty.
        /// </summary>
        public volatile bool _queueingDone;
        /// <summary>
        /// Counts files queued by the iterator in this run; reset at each start.
        /// </summary>
        long _analyserTarget;
        Timer progressTimer;
        
        /// <summary>
        /// Created by startBackup after the backup id request; the timer callback and the analysis
        /// loop test it for null because they can run before it exists.
        /// </summary>
        internal IAsyncUploadProcessor processor = null;

        /// <summary>
        /// Runs every 100 ms: disposes the timer once a stop is requested, and pushes site progress
        /// at most once every 30 seconds. For example, with the last update at tick 5000 and the
        /// current tick at 40000, the difference of 35000 exceeds 30000 and an update is sent.
        /// </summary>
        private void progressTimerCallBack(object o)
        {
            if (_threadStop == true)
            {
                try
                {
                    progressTimer.Dispose();
                }
                catch (Exception e)
                {
                }
            }

            // TickCount wraps about every 24.9 days; the difference taken as unsigned stays correct
            // across a single wrap.
            if ((uint)(Environment.TickCount - _lastSiteProgressUpdate) > BackupSiteStatsUpdateIntervalMS && processor != null)
            {
                processor.updateSiteBackupProgressAsync(this.progress);
                _lastSiteProgressUpdate = Environment.TickCount;
            }
        }
        
        public string currentBackupId { get; set; }
        private const int BackupSiteStatsUpdateIntervalMS = 30 * 1000;
        long _lastSiteProgressUpdate; //site update progress every 30 seconds
        private bool _dragDropBackup;
        /// <summary>
        /// Byte limit, overwritten by every startBackup: the user setting in megabytes times
        /// 1024*1024, or 5 GB when the setting does not parse or the backup is drag-drop.
        /// </summary>
        private long maxUserFileSize = 5 * 1024 * 1024;
        /// <summary>
        /// Restamped in startBackup right after the backup id request.
        /// </summary>
        public DateTime backupInitiatedTime = DateTime.Now;

        /// <summary>
        /// Runs on the backup thread. It builds the queues and starts the analysis thread, then the
        /// upload processor. It then walks drives and shares, waits for the processor, and finally
        /// reports and cleans up.
        /// </summary>
        void startBackup()
        {        
            // 1. Iterate over the folders        
            try
            {                
                this.progress.resetToDefaults();
                
                progressReporter.signalBackupRunning(this);
                PerformanceMonitor.startPerformanceMonitor();
                
                // Due time 0 and period 100 ms, so progress pushes start immediately; the timer is
                // disposed on every exit path of this method.
                progressTimer = new Timer(new TimerCallback(progressTimerCallBack), null, 0, 100);

                if (_dragDropBackup == false)
                {
                    KVStore.SetValue(KVStore.KVKey.ManualBackupState, true.ToString());                    
                }

                //make sure the account is trial
                _isTrial = Settings.GetSetting(Settings.SettingKey.SubscriptionType).value.ToLower().Contains("trial");

                Logger.logMessage("entered backup thread isTrial=" + _isTrial.ToString(), Logger.LogFile.BACKUP);
                nickbFailFiles = new List<string>();
                nickbSuccessFiles = new List<BackupQueueItem>();
                _analyserTarget = 0;

                // init all queues - only the filter queue can startout as a non persistent queue
                // its uncertain whether the outputQueue should be persistent... because if the
                // app is closed while the queue still has entries, you end up with those
                // entries permanently marked as queued
                _filterQueueZipper = new DualBufferedQueue<BackupQueueItem>("backupFilterQueue", 2000);
                _backupQueueZipper = new DualBufferedQueue<BackupQueueItem>("backupQueue", 2000);
                // Opened only now, after both queues exist, so drag-drop items from addQueueItem
                // land in this run's filter queue.
                _filterQueueReady.Set();

                if (this._dragDropBackup == false)
                {
                    _statePersistence = null;
                    _statePersistence = RalraRex.DatabaseV2.StatePersistence.getStatePersistence();
                    // The sync folder is excluded in both the check-state store and the filter,
                    // and the application's own path in the filter, keyed by uppercased path.
                    _statePersistence.excludeFolders[Settings.GetSetting(Settings.SettingKey.SyncFolderPath).value.ToUpper()] = true;
                    _backupFilter = new BackupFilterConfiguration();
                    _backupFilter.LoadUserSettings();
                    _backupFilter.disallowedFolders[Settings.GetSetting(Settings.SettingKey.SyncFolderPath).value.ToUpper()] = true;
                    _backupFilter.disallowedFolders[SystemInfo.getAppPath().ToUpper()] = true;

                }
                //by starting backups via drag drop we dont want the last backup to keep getting reset !!
                double lastBackupStamp = StackCommon.Timestamp(DateTime.Now);
                string timeStampString = lastBackupStamp.ToString();

                string hardwareID = Settings.GetSetting(Settings.SettingKey.ComputerSourceID).value;
                
                // Reduced redundancy is requested when the setting's value contains "true".
                ALTANIXClient altanixClient = new ALTANIXClient(SystemInfo.getResourceDir(), EvveLio.Request.RequestObjects.DataSet.backup, Settings.GetSetting(Settings.SettingKey.ReducedRedundancy).value.Contains("true"));
                altanixClient.deviceId = hardwareID;

                if (this._dragDropBackup == false)
                {
                    // For example, a setting of "100" becomes 100 * 1024 * 1024 = 104857600 bytes.
                    if (long.TryParse(Settings.GetSetting(Settings.SettingKey.BackupUserMaxFileSize).value, out maxUserFileSize))
                    {
                        maxUserFileSize = maxUserFileSize * 1024 * 1024;
                    }
                    else
                    {
                        // The l suffix makes the final factor long, so 5 * 1024 * 1024 * 1024 =
                        // 5368709120 is computed in 64 bits rather than overflowing int.
                        maxUserFileSize = 5 * 1024 * 1024 * 1024l; //5 GB default max file size
                    }
                }
                else
                {
                    //just default to 5 GB, because the last thing you want on a drag n drop is the 
                    //lack of a file
                    maxUserFileSize = 5 * 1024 * 1024 * 1024l;
                }
                Logger.logMessage("maxUFSz = " + maxUserFileSize, Logger.LogFile.BACKUP);
                if (this._dragDropBackup == false)
                {
                    Settings.SetValue(Settings.SettingKey.BackupCurrentState, "indexing");
                }

                bool loadedQueueOk = false;                

                bool vssUsed = false;
                List<DriveInfo> availableDrives = new List<DriveInfo>();
                List<string> vssEnableDrives = new List<string>();
                if (this._dragDropBackup == false)
                {
                    // Drives are listed only for non-drag-drop backups; a drag-drop run keeps the
                    // empty list and scans no drives.
                    availableDrives = FileManager.getLocalDrives();
                    List<string> enabledVSSformatted = new List<string>();
                    vssEnableDrives = Settings.EnabledVSSDrives;
                    // Snapshots are used only by non-trial accounts with VSS enabled and at least
                    // one VSS drive, and only for drives whose check state is not UNCHECKED.
                    if (_isTrial == false && Settings.GetSetting(Settings.SettingKey.EnableVSS).value.ToLower().Contains("true") && vssEnableDrives.Count > 0)
                    {                        
                        //we have some vss vdrives enabled - only use vss for the ones that are set for backup
                        FileBrowserStatePersistence s = StatePersistence.getStatePersistence();
                        foreach (DriveInfo st in availableDrives)
                        {
                            if (s.getDirCheckState(st.Name) != CheckState.UNCHECKED &&  vssEnableDrives.Contains(st.Name))
                            {

                                vssUsed = true;
                                enabledVSSformatted.Add(st.Name);
                            }
                        }
                        // Started asynchronously before queueing, so the snapshot can form while
                        // files are scanned.
                        VSSFileAccessor.startSnapshotAsync(enabledVSSformatted);
                    }
                }
                // Started before queueing; while the filter queue is empty and _queueingDone is
                // false it sleeps 200 ms per pass.
                analyseQueueAsync();

                int attempt = 0;
                this.currentBackupId = null;

                // Up to three attempts; if all fail the backup carries on with a null or empty id,
                // which is still handed to the processor.
                while (string.IsNullOrEmpty(this.currentBackupId) == true && attempt < 3)
                {
                    attempt++;
                    try
                    {
                        // Scheduled backups are initiated as BackupType.Deletion and drag-drop
                        // ones as BackupType.DragDrop.
                        this.currentBackupId = altanixClient.InititateBackup(_dragDropBackup == false ? BackupType.Deletion : BackupType.DragDrop).backup_id;
                    }
                    catch (Exception e)
                    {
                        Logger.logMessage("Backup initiate attempt " + attempt + " failed", Logger.LogFile.BACKUP);
                        Logger.logException(e, Logger.LogFile.BACKUP);
                    }
                }
                if (string.IsNullOrEmpty(this.currentBackupId) == true)
                {
                    Logger.logMessage("Initiate backup call failed.. carrying on regardless", Logger.LogFile.BACKUP);
                }
                if (_isTrial == true)
                {
                    try
                    {
                        List<DeviceDebugListItem> backupInitiatedToken = new List<DeviceDebugListItem>();
                        backupInitiatedToken.Add(new DeviceDebugListItem("app_backup_initiated",
                            DateTime.Now, ""));
                        altanixClient.sendDeviceDebug(backupInitiatedToken);
                    }
                    catch (Exception e)
                    {
                    }
                }
                this.backupInitiatedTime = DateTime.Now;
                // Consumes _backupQueueZipper, which the analysis thread fills; it can start
                // before any file has been queued.
                this.processor = new AsyncUploadProcessor(this, _isTrial, _backupQueueZipper, currentBackupId, vssUsed, this.progress);
                processor.startProcessing();

                // The share list is refreshed and connections attempted before shares are walked
                // below.
                Settings.refreshNetworkACL();
                Settings.networkShareACL.tryConnectAll();

                if (_dragDropBackup == false)
                {
                    foreach (DriveInfo di in availableDrives)
                    {
                        Logger.logMessage("queueing files for drive: " + di.Name, Logger.LogFile.BACKUP);
                        // A false result means the iterator stopped early (stop request or trial
                        // cap); it aborts the remaining drives and skips network shares.
                        loadedQueueOk = queueDirFiles2(di.Name);
                        if (loadedQueueOk == false)
                        {
                            break;
                        }
                    }

                    if (loadedQueueOk == true)
                    {
                        foreach (NetworkShareCredential networkShare in Settings.networkShareACL)
                        {
                            Logger.logMessage("queuing files for network share: " + networkShare.sharePath, Logger.LogFile.BACKUP);

                            loadedQueueOk = queueDirFiles2(networkShare.sharePath);

                            if (loadedQueueOk == false)
                            {
                                break;
                            }
                        }
                    }
                    // The analysis loop may exit as soon as this is true and the filter queue is
                    // empty, so it is set only after all drives and shares have been walked.
                    _queueingDone = true;
                    // signal the final batch of files - ensure that queue has been completed before setting this
                    lock (progress)
                    {
                        progress.queueingComplete = true;
                    }
                    _filterQueueZipper.finishBatch();
                }
                
                // Also taken when no local drives were listed, since loadedQueueOk starts false.
                // Marks ResumeRequired, clears the stop flag, reports the stop and stops the
                // snapshot for non-trial accounts before returning.
                if (_dragDropBackup == false && loadedQueueOk == false)
                {
                    GC.Collect();
                    KVStore.SetValue(KVStore.KVKey.ResumeRequired, true.ToString());                    
                    _threadStop = false;
                    progressReporter.signalBackupStopped(this);
                    if (_isTrial == false)
                    {
                        VSSFileAccessor.stopSnapshotAsync();
                    }
                    this.progressTimer.Dispose();
                    altanixClient.Dispose();
                    return;
                }
                
                // Only updates the progress text; the snapshot itself was started before queueing.
                if (_dragDropBackup == false && _isTrial == false && Settings.GetSetting(Settings.SettingKey.EnableVSS).value.ToLower().Contains("true") && vssEnableDrives.Count > 0)
                {
                    lock (progress)
                    {
                        progress.miscAction = "Initiating Volume Shadow Copy Snapshot";
                        progress.currentFileName = "Waiting for VSS...";
                    }
                }                
                if (_isTrial == true)
                {
                    // Risk files are sent whenever the RiskFilesSent value does not parse as true;
                    // this method only reads that value.
                    bool rkFilesSent = false;
                    bool.TryParse(KVStore.GetValue(KVStore.KVKey.RiskFilesSent).Value, out rkFilesSent);
                    if (rkFilesSent == false)
                    {
                        Logger.logMessage("sending rkfiles", Logger.LogFile.BACKUP);
                        // The batch is the first min(count, 1000) items; for example 1500 queued
                        // trial files give a batch of 1000.
                        int batchSize = riskFilesQueue.Count > TRIAL_QUEUE_MAX_FILES ? (int)TRIAL_QUEUE_MAX_FILES : riskFilesQueue.Count;
                        if (batchSize > 0)
                        {
                            BackupQueueItem[] batch = new BackupQueueItem[batchSize];
                            try
                            {
                                riskFilesQueue.CopyTo(0, batch, 0, batchSize);
                                sendRiskFiles(batch);
                            }
                            catch (Exception e)
                            {
                                Logger.logMessage("rkfiles failed", Logger.LogFile.BACKUP);
                            }
                        }
                    }
                }
                // Blocks until the processor signals completion, either on its own or through
                // stopBackup's setProcessingDone.
                processor.processingDone.WaitOne();
                
                // The snapshot is stopped only when one was started above.
                if (vssUsed == true && _isTrial == false)
                {
                    VSSFileAccessor.stopSnapshotAsync();
                }
                // Stopped path: records the last backup time for scheduled backups and returns
                // without building the trial summary.
                if(_threadStop == true)
                {
                    progressReporter.signalBackupStopped(this);
                    if (_dragDropBackup == false) Settings.SetValue(Settings.SettingKey.LastBackupTime, DateTime.Now.ToString());
                    _threadStop = false;
                    GC.Collect();
                    this.progressTimer.Dispose();
                    altanixClient.Dispose();
                    GC.Collect();
                    return;
                }                
                progressReporter.signalBackupStopped(this);     
                if (_dragDropBackup == false) Settings.SetValue(Settings.SettingKey.LastBackupTime, DateTime.Now.ToString());

                Logger.logMessage("backup processing done", Logger.LogFile.BACKUP);
                this.progressTimer.Dispose();
                altanixClient.Dispose();

                if (_isTrial == true && nickbFailFiles.Count > 0)
                {
                    // Format: each failed name followed by "||", one extra "|", then each success
                    // as name|size, plus |resourceId when found, followed by "||". For example,
                    // failure a.doc and success b.txt of size 10 with id r1 give
                    // "a.doc|||b.txt|10|r1||", stored trimmed as "a.doc|||b.txt|10|r1".
                    string finalPaths = "";
                    foreach (string path in nickbFailFiles)
                    {
                        finalPaths = finalPaths + path + "||";
                    }
                    finalPaths = finalPaths + "|";

                    //does resource_id for each successfulfile
                    using (RalraRex.RemoteData.FileManagement.FileManagement fm = new RalraRex.RemoteData.FileManagement.FileManagement(EvveLio.Request.RequestObjects.DataSet.backup))
                    {
                        foreach (BackupQueueItem bi in nickbSuccessFiles)
                        {
                            string resourceId = fm.getResourceIdByPath(bi.filePath);
                            finalPaths = finalPaths + Path.GetFileName(bi.filePath) + "|" + bi.size;
                            if (string.IsNullOrEmpty(resourceId) == false)
                            {
                                finalPaths = finalPaths + "|" + resourceId;
                            }
                            finalPaths = finalPaths + "||";
                        }
                    }
                    KVStore.SetValue(KVStore.KVKey.NickBFiles, finalPaths.TrimEnd('|').TrimEnd('|').TrimStart('|').TrimStart('|') );
                }
                
                progressReporter.signalBackupStopped(this);
                _statePersistence = null;
                GC.Collect();
            }
            catch( Exception e)
            {
                Logger.logException(e, Logger.LogFile.BACKUP);
                progressTimer?.Dispose();
            }
        }

        // dragdrop method for threading-safe addition of Queue items        
        public void addQueueItem(BackupQueueItem item)
        {
            // Blocks until startBackup has created this run's queues; each item raises the totals
            // and clears queueAnalysisComplete, so analysis is reported as unfinished until it
            // drains again.
            _filterQueueReady.WaitOne();
            _filterQueueZipper.Add(item);
            progress.queueAnalysisComplete = false;
            progress.incrementTotalFiles(1);
            progress.incrementBytesTotal(item.size);

            // A finished analysis thread is restarted so items added after analysis ended are
            // still processed.
            if (this._analyseThread == null || this._analyseThread.IsAlive == false)
            {
                this.analyseQueueAsync();
            }
        }

        /// <summary>
        /// Returns false if loop stop was required. Returns true is loop was completed successfully
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        bool queueDirFiles2(string dir)
        {
            // The iterator receives the file handler, the folder gate, the pause event and the
            // stop flag by reference, so pause and stop take effect mid-walk.
            return FileSystemIterator.RecurseFileSystem(dir, new FileSystemIterator.ProcessFileHandler(this.FileIteratorHandler), new FileSystemIterator.FolderGoNoGo(folderGoNoGo), _pausingDone, ref this._threadStop);
        }

        /// <summary>
        /// Returns false only to stop the whole walk (trial cap); true means continue, whether or
        /// not this file was queued. Checks run in order: size, file check state, filter rules.
        /// </summary>
        private bool FileIteratorHandler(RalraRex.Utilities.Info fileInfo)
        {
            if (this._isTrial == true)
            {
                // A trial walk stops at 1000 total files or once 30 * 1024 * 1024 = 31457280
                // queued bytes are reached.
                if (progress.totalFiles >= TRIAL_QUEUE_MAX_FILES || trialQueueSize >= (30 * (1024 * 1024)))
                {
                    return false; //this will stop the file iteration      
                }
            }

            if (fileInfo.Size > maxUserFileSize)
            {
                // Oversized files are skipped for every account; trial accounts also record up to
                // 20 of their names.
                if (_isTrial == true && nickbFailFiles.Count < 20)
                {
                    nickbFailFiles.Add(fileInfo.FileName);
                }
                return true;
            }
            if (_statePersistence.getFileCheckState(fileInfo.Path) == false)
            {
                return true;
            }
            if (FileFilter.fileIsAllowed(fileInfo.Path, _backupFilter, fileInfo.FileAttributes) == false)
            {
                return true;
            }
            if (_isTrial == true)
            {
                riskFilesQueue.Add(new BackupQueueItem(fileInfo.Path, fileInfo.Size, fileInfo.ModifiedDate.ToBinary(), "", ""));
                trialQueueSize += fileInfo.Size;
            }
            // Each accepted file goes to the filter queue and raises the file and byte totals.
            _filterQueueZipper.Add(new BackupQueueItem(fileInfo.Path, fileInfo.Size, fileInfo.ModifiedDate.ToBinary(), "", ""));
            _analyserTarget++;

            progress.incrementTotalFiles(1);
            progress.incrementBytesTotal(fileInfo.Size);
            return true;
        }

        bool folderGoNoGo(string folderPath)
        {
            // A folder is pruned when it is unchecked or the filter disallows it; folders in any
            // other check state are entered.
            if (_statePersistence.getDirCheckState(folderPath) == CheckState.UNCHECKED || FileFilter.folderIsAllowed(folderPath, _backupFilter) == false)
            {                
                return false;
            }
            return true;
        }

        void sendRiskFiles(object riskFiles)
        {
            try
            {
                // Takes object so it can also serve as a thread start; it uses its own client with
                // reduced redundancy set and the stored device id.
                BackupQueueItem[] batch = riskFiles as BackupQueueItem[];
                ALTANIXClient client = new ALTANIXClient(SystemInfo.getResourceDir(), EvveLio.Request.RequestObjects.DataSet.backup, true);
                client.deviceId = Settings.GetSetting(Settings.SettingKey.ComputerSourceID).value;
                client.sendRiskFiles(batch);
                client.Dispose();
            }
            catch (Exception e)
            {
                Logger.logMessage("rkfiles func threw exception", Logger.LogFile.BACKUP);
            }
        }

        void analyseQueueAsync()
        {
            try
            {
                _analyseThread = new Thread(analyseQueue);
                _analyseThread.Name = "backupFilterThread";
                _analyseThread.Priority = ThreadPriority.BelowNormal; //do this thread a priority                
                _analyseThread.IsBackground = true;
                _analyseThread.Start();
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Moves items from the filter queue to the backup queue. It drops files whose journal
        /// entry has the same mtime and counts them as already stored. When done, it marks queue
        /// analysis complete.
        /// </summary>
        void analyseQueue()
        {    
            // Used only to convert paths between local and remote form.
            ALTANIXClient mb = new ALTANIXClient(SystemInfo.getResourceDir(), EvveLio.Request.RequestObjects.DataSet.backup, true);
                      
            List<BackupQueueItem> chunk = new List<BackupQueueItem>();
            // One command is reused for every chunk; its parameters are cleared at the start of
            // each pass.
            using (SQLiteCommand cmd = StandardQueries.getControllerFromType(DB.file_cache).GetEmptyCommand())
            {                
                // Runs until a stop request, or until queueing is done and the filter queue is
                // empty; each pass first blocks while paused.
                while (_threadStop == false && (_queueingDone == false || _filterQueueZipper.Count > 0))
                {
                    _pausingDone.WaitOne();
                    PerformanceMonitor.slowDownThread();
                    chunk.Clear();
                    chunk.AddRange(_filterQueueZipper.Pop(QUERY_CHUNK_SIZE));
                    if (chunk.Count == 0)
                    {
                        // An empty pop while queueing continues sleeps 200 ms before trying again.
                        Thread.Sleep(200);
                    }
                    else if (chunk.Count > 0)
                    {
                        lock (progress)
                        {
                            progress.queueFilesAnalysed += chunk.Count;
                        }
                        int s = Environment.TickCount;
                        // Matches the lowercased path plus fileName in the journal against the
                        // lowercased remote form of each queued path; for three items the text
                        // ends "in (@p0,@p1,@p2) limit 3".
                        StringBuilder sb = new StringBuilder("SELECT path || fileName as file, mtime, hash, resourceId from file_journal where ");

                        cmd.Parameters.Clear();
                        bool pop = true;
                        foreach (BackupQueueItem bi in chunk)
                        {
                            string paramName = "@p" + cmd.Parameters.Count;
                            if (pop == true)
                            {
                                sb.Append("lower(path) || lower(fileName) in (" + paramName);
                                pop = false;
                            }
                            else
                            {
                                sb.Append("," + paramName);
                            }
                            cmd.Parameters.AddWithValue(paramName, mb.PathUtils.convertToRemotePath(bi.filePath).ToLower());
                        }
                        sb.Append(") limit " + chunk.Count);
                        List<AnalyseResultItem> queryResults = new List<AnalyseResultItem>();

                        cmd.CommandText = sb.ToString();
                        // If the query throws, queryResults stays empty and the whole chunk is
                        // forwarded as new.
                        try
                        {
                            using (SQLiteDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {                                    
                                    queryResults.Add(new AnalyseResultItem
                                    {
                                        mtime = reader.GetInt64(1),
                                        file = mb.PathUtils.convertToFileSystemPath(reader.GetString(0)),
                                        dbChecksum = reader.GetString(2),
                                        resourceId = reader.GetString(3)
                                    });
                                }
                            }
                        }
                        catch (Exception e)
                        {
                        }
                        // Both loops run backwards so RemoveAt does not shift unvisited entries. A
                        // matching row passes its checksum and resource id to the item, then is
                        // removed so it cannot match again. If the mtime also matches, the item is
                        // counted as stored and dropped. For example, with chunk [a, b] and an
                        // unchanged row for b, only a is forwarded.
                        for (int i = chunk.Count - 1; i >= 0; i--)
                        {
                            for (int j = queryResults.Count - 1; j >= 0; j--)
                            {
                                if (chunk[i].filePath.ToLower() == queryResults[j].file.ToLower())
                                {
                                    chunk[i].existingChecksum = queryResults[j].dbChecksum;
                                    chunk[i].existingResourceId = queryResults[j].resourceId;
                                    if (chunk[i].mtime == queryResults[j].mtime)
                                    {
                                        progress.incrementBytesStored(chunk[i].size);
                                        progress.incrementBytesUploaded(chunk[i].size);
                                        progress.incrementFilesComplete(1);
                                        chunk.RemoveAt(i);
                                    }
                                    queryResults.RemoveAt(j);
                                    break;
                                }
                            }
                        }
                        // Remaining items carry any existing checksum and resource id found above
                        // to the processor.
                        foreach (BackupQueueItem localQueueItem in chunk)
                        {
                            _backupQueueZipper.Add(localQueueItem);
                        }
                        queryResults.Clear();

                        // only at the end of queue analysis update the site progress here
                        try
                        {                            
                            // Pushes site progress only while queueAnalysisComplete is true.
                            if (progress.queueAnalysisComplete == true) processor.updateSiteBackupProgressAsync(progress);
                        }
                        catch (Exception e)
                        {
                        }
                    }
                }                
            }
            try
            {
                mb.Dispose();
            }
            catch (Exception e) { }
            // After the loop, the queue is finished and flushed, then analysis is marked complete
            // under the progress lock, and a final progress push is sent if the processor exists.
            _filterQueueZipper.finishBatch();            
            _filterQueueZipper.flushAllQueues();
            lock (progress)
            {
                progress.queueAnalysisComplete = true;
            }
            if (processor != null) processor.updateSiteBackupProgressAsync(progress);
        }

        public event EventHandler BackupStopped;
        /// <summary>
        /// Raises BackupStopped when it has subscribers; the two methods below follow the same
        /// pattern for BackupPaused and BackupRunning.
        /// </summary>
        public void OnBackupStopped()
        {
            if (BackupStopped != null)
            {
                BackupStopped(this, new EventArgs());
            }
        }

        public event EventHandler BackupPaused;
        public void OnBackupPaused()
        {
            if (BackupPaused != null)
            {
                BackupPaused(this, new EventArgs());
            }
        }

        public event EventHandler BackupRunning;
        public void OnBackupResumed()
        {
            if (BackupRunning != null)
            {
                BackupRunning(this, new EventArgs());
            }
        }
    }
}
