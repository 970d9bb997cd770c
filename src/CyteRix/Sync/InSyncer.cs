/*
 * Turns the server's change log for the sync folder into queued incoming work: folder creations,
 * renames and deletions, file downloads and file deletions. sync gates on the sync license, then
 * updateFromServerData picks either a full snapshot or the changes since the last successful sync.
 * generateQueueData filters that log against the local resource database, the file_journal table
 * and the disk before handing items to the QueueMarshall. Folders are filtered and queued before
 * any file, and folder creation is preceded by a rename check that moves an existing local folder
 * under its server parent and name. The snapshot flag and the sync root resource id are static, so
 * all instances in the process share them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using RalraRex;
using RalraRex.DatabaseV2;
using RalraRex.InterApp.Remoting.ClientServer;
using RalraRex.RemoteData.FileManagement;
using RalraRex.ResourceLimits;
using RalraRex.Sync;
using RalraRex.Utilities;
using EvveLio.DataTransfer;
using EvveLio.Request.RequestObjects;
using EvveLio.Support;
using MellaTix;
using MellaTix.Utilities;
using VSS;

namespace CyteRix.Sync
{
    [ComVisible(false)]
    public class InSyncer : IInSyncer
    {
        /// <summary>
        /// Static, so the full snapshot is taken only by the first sync in the process, or when
        /// forceWalkThrough is set; every later InSyncer gets incremental logs.
        /// </summary>
        private static bool firstLoadDone = false;

        private ALTANIXClient _client;

        private FileManagement _fileManagement;

        private QueueMarshall _queueMarshal;

        private IFileAccessor fileAccessor;
        /// <summary>
        /// Shared by every instance and taken from the first client whose rootResourceId is read
        /// while this is still null or empty.
        /// </summary>
        private static string _syncRootResource;

        public int nextRetry;

        public InSyncer()
        {
            nextRetry = 2;
            _fileManagement = new FileManagement(DataSet.sync);
            _queueMarshal = new QueueMarshall(Initiator.INSYNC);
            _client = new ALTANIXClient(SystemInfo.getResourceDir(), DataSet.sync, true);
            // The client identifies itself to the server with the ComputerSourceID setting.
            _client.deviceId = Settings.GetSetting(Settings.SettingKey.ComputerSourceID).value;
            if (string.IsNullOrEmpty(InSyncer._syncRootResource))
            {
                InSyncer._syncRootResource = this._client.rootResourceId;
            }

            this.fileAccessor = new VSS.StandardFile();
        }

        /// <summary>
        /// With forceWalkThrough true the full snapshot is requested even after the first load, so
        /// the whole sync folder is compared again.
        /// </summary>
        public void sync(bool forceWalkThrough = false)
        {
            if (!ResourceLimits.syncLicenseCheck())
            {
                // When the license check fails no server call is made, and the retry delay setting
                // is raised to 30000; syncLicenseCheck has already logged and signalled the error.
                Settings.SetValue(Settings.SettingKey.SyncRetryDelay, "30000");
                return;
            }

            updateFromServerData(forceWalkThrough);
        }

        private void updateFromServerData(bool forceWalkThrough)
        {
            var lastSyncAt = 0.0;
            // Double.TryParse sets lastSyncAt to 0 on a missing or unparsable value, so an
            // incremental request then starts from time 0.
            Double.TryParse(Settings.GetSetting(Settings.SettingKey.LastSyncSuccessTime).value, out lastSyncAt);

            var changeLog = new ChangeLog();

            // First pass or forced: take the whole current state of the sync folder. Otherwise
            // take only the entries newer than lastSyncAt.
            if (!firstLoadDone || forceWalkThrough)
            {
                changeLog = _client.getSyncFolderChangeLogSnapshot();
                firstLoadDone = true;
            }
            else
            {
                changeLog = _client.getSyncChangeLog(lastSyncAt);
            }
            changeLog.FilterToCurrentState();
            generateQueueData(changeLog);
        }

        /// <summary>
        /// Parse through changes and load queue.
        /// </summary>
        /// <param name="changeLog"></param>
        private void generateQueueData(ChangeLog changeLog)
        {
            //First deal with folders.
            var changedFolders = extractChangedFolders(changeLog.getByResourceType(ResourceType.folder));

            // Folders are queued before any file from the same log.
            for (var fc = 0; fc < changedFolders.Count; fc++)
            {
                handleFolderChanged(changedFolders[fc]);
            }

            var changedFiles = extractChangedFiles(changeLog.getByResourceType(ResourceType.file));

            for (var fc = 0; fc < changedFiles.Count; fc++)
            {
                // Files still being created or uploaded, or in an unknown state, are not queued;
                // only active files are downloaded and only deleted files are removed.
                switch (changedFiles[fc].current_state)
                {
                    case ResourceStatus.initiated:
                    case ResourceStatus.uploading:
                    case ResourceStatus.unknown:
                        break;

                    case ResourceStatus.active:
                        Thread.Sleep(2); 
                        // The checksum, size and microtime travel with the download entry.
                        _queueMarshal.addToDownloadQueue(changedFiles[fc].resource_id, changedFiles[fc].parent_resource, changedFiles[fc].file_size, changedFiles[fc].resource_name, changedFiles[fc].checksum, changedFiles[fc].microtime);
                        break;

                    case ResourceStatus.deleted:
                        Thread.Sleep(2);
                        // An incoming delete carries the same size, checksum and time fields as a
                        // download.
                        _queueMarshal.addIncomingAction(changedFiles[fc].resource_id, changedFiles[fc].parent_resource, changedFiles[fc].resource_name, ResourceType.file, ActionType.DELETE,
                    changedFiles[fc].microtime, changedFiles[fc].file_size, changedFiles[fc].checksum);
                        break;
                }
            }
            // The lists are emptied and released once every item has been handed to the queue.
            changedFolders.Clear();
            changedFolders = null;
            changedFiles.Clear();
            changedFiles = null;
        }

        /// <summary>
        /// Filter changed items to those that are not current.
        /// </summary>
        /// <param name="folders"></param>
        /// <returns></returns>
        private List<ChangeLogItem> extractChangedFolders(List<ChangeLogItem> folders)
        {
            var filteredFolders = new List<ChangeLogItem>();

            foreach (var folder in folders)
            {
                //check items have not been subsequently deleted
                if (folder.current_state == ResourceStatus.deleted)
                {
                    // A deleted folder is dropped when file_journal holds a servertime for the
                    // same resourceId at or after this change's microtime. For example, a delete
                    // at 1000 with a journal servertime of 1200 is skipped. The id is
                    // quote-escaped before it is placed in the SQL text.
                    var query = QF.select("file_journal", "servertime", "resourceId='" + sqlEscape(folder.resource_id) + "' AND servertime>=" + folder.microtime);
                    int deletedResourceFound = StandardQueries.executeScalarInt(query, DB.file_cache);
                    // executeScalarInt yields the servertime found, and any nonzero result counts
                    // as a match; a 0 result lets the folder through.
                    if (deletedResourceFound != 0)
                    {
                        continue;
                    }
                }

                //Local check for exist.
                if (!_fileManagement.resourceIdExists(folder.resource_id))
                {
                    // Folders whose resource id is unknown locally always pass the filter.
                    filteredFolders.Add(folder);
                    continue;
                }
                else
                {
                    //Check this location on the disk
                    var localPath = _fileManagement.fullPathFromResourceId(folder.parent_resource);
                    localPath = _fileManagement.syncPathToFileSystemPath(localPath);
                    // The expected location is the parent's local file-system path, with trailing
                    // backslashes trimmed, joined to the server's folder name. A known folder
                    // passes only when that directory is missing.
                    localPath = localPath.TrimEnd('\\') + "\\\\" + folder.resource_name;
                    if (!Directory.Exists(localPath))
                    {
                        filteredFolders.Add(folder);
                        continue;
                    }
                }
            }
            return filteredFolders;
        }

        /// <summary>
        /// Keeps a file change when its resource id is unknown locally, when no file is found at
        /// the parent's path plus the server name, or when the file exists and the journal has no
        /// row for that id whose hash differs from the local MD5.
        /// </summary>
        private List<ChangeLogItem> extractChangedFiles(List<ChangeLogItem> files)
        {
            var filteredFiles = new List<ChangeLogItem>();

            foreach (var file in files)
            {
                //check the items id is not already in the database
                if (!_fileManagement.resourceIdExists(file.resource_id))
                {
                    filteredFiles.Add(file);
                    continue;
                }
                else
                {
                    //Check this location on the disk
                    var localPath = _fileManagement.fullPathFromResourceId(file.parent_resource);
                    localPath = _fileManagement.syncPathToFileSystemPath(localPath);
                    localPath = localPath.TrimEnd('\\') + "\\\\" + file.resource_name;
                    if (!File.Exists(localPath))
                    {
                        filteredFiles.Add(file);
                        continue;
                    }
                    else
                    {
                        // The local content is hashed through the shared fileAccessor before it is
                        // compared with the journal.
                        var localFileHash = FileManager.getMD5FromFile(localPath, this.fileAccessor);

                        // This counts journal rows for the id whose hash differs from the local
                        // MD5. A count of 0 means the journal agrees with the disk, or has no row,
                        // and the file is kept.
                        var query = QF.select("file_journal", "*", "resourceId='" + sqlEscape(file.resource_id) + "' AND hash!='" + sqlEscape(localFileHash) + "'");
                        int changedResourceFound = StandardQueries.countOnly(query, DB.file_cache);
                        if (changedResourceFound == 0)
                        {
                            filteredFiles.Add(file);
                        }
                    }
                }
            }

            return filteredFiles;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, for example
        /// it's becomes it''s. A null value converts to an empty string.
        /// </summary>
        private static string sqlEscape(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Queues one file change with the same rules as the loop in generateQueueData. Active
        /// files are downloaded, deleted files get a DELETE action, and all other states are
        /// ignored.
        /// </summary>
        private void handleFileChanged(ChangeLogItem changedFile)
        {
            switch (changedFile.current_state)
            {
                case ResourceStatus.active:
                    Thread.Sleep(2);
                    _queueMarshal.addToDownloadQueue(
                        changedFile.resource_id,
                        changedFile.parent_resource,
                        changedFile.file_size,
                        changedFile.resource_name,
                        changedFile.checksum,
                        changedFile.microtime);
                    break;

                case ResourceStatus.deleted:
                    Thread.Sleep(2);
                    _queueMarshal.addIncomingAction(
                        changedFile.resource_id,
                        changedFile.parent_resource,
                        changedFile.resource_name,
                        ResourceType.file,
                        ActionType.DELETE,
                        changedFile.microtime,
                        changedFile.file_size,
                        changedFile.checksum);
                    break;

                case ResourceStatus.initiated:
                case ResourceStatus.uploading:
                case ResourceStatus.unknown:
                    break;
            }
        }

        /// <summary>
        /// Maps a folder's server state to queue actions. Initiated and active folders get a rename
        /// check followed by MAKE_DIR. Deleted folders get DELETE, uploading folders get nothing,
        /// and unknown ones get only the rename check.
        /// </summary>
        private void handleFolderChanged(ChangeLogItem changedFolder)
        {
              switch (changedFolder.current_state)
              {
                  case ResourceStatus.initiated:
                      // The rename runs before MAKE_DIR, so a folder already present locally under
                      // another path is queued to move first.
                      handleFolderRename(changedFolder);
                      Thread.Sleep(2);
                      _queueMarshal.addIncomingAction(changedFolder.resource_id, changedFolder.parent_resource, changedFolder.resource_name, ResourceType.folder, ActionType.MAKE_DIR, changedFolder.microtime);
                      break;

                  case ResourceStatus.active:
                      handleFolderRename(changedFolder);
                      Thread.Sleep(2);
                      _queueMarshal.addIncomingAction(changedFolder.resource_id, changedFolder.parent_resource, changedFolder.resource_name, ResourceType.folder, ActionType.MAKE_DIR, changedFolder.microtime);
                      break;

                  case ResourceStatus.deleted:
                      Thread.Sleep(2);
                      _queueMarshal.addIncomingAction(changedFolder.resource_id, changedFolder.parent_resource, changedFolder.resource_name, ResourceType.folder, ActionType.DELETE, changedFolder.microtime);
                      break;

                  case ResourceStatus.uploading:
                      break;

                  // Unknown-state folders are only repositioned, never created.
                  case ResourceStatus.unknown:
                      handleFolderRename(changedFolder);
                      break;
              }
        }

        /// <summary>
        /// Queues a RENAME that places the folder under its server parent with its server name. It
        /// builds both paths from the local resource database.
        /// </summary>
        private void handleFolderRename(ChangeLogItem changedFolder)
        {
            var parentFolderPath = _fileManagement.fullPathFromResourceId(changedFolder.parent_resource);

            var folderPath = _fileManagement.fullPathFromResourceId(changedFolder.resource_id);

            // When neither the parent nor the folder resolves to a local path, nothing can be
            // placed and no action is queued.
            if (string.IsNullOrEmpty(parentFolderPath) && string.IsNullOrEmpty(folderPath))
            {
                return;
            }

            // Here the folder itself is not known locally but its parent is. The RENAME carries an
            // empty source path and only the target: the parent's file-system path plus the name,
            // cleaned of illegal file and path characters.
            if (string.IsNullOrEmpty(folderPath))
            {
                folderPath = _fileManagement.syncPathToFileSystemPath(parentFolderPath.TrimEnd('\\')) + "\\" + StringUtil.cleanIllegalFileChars(changedFolder.resource_name);
                folderPath = StringUtil.cleanIllegalPathChars(folderPath, false);
                _queueMarshal.addIncomingAction(changedFolder.resource_id, changedFolder.parent_resource, changedFolder.resource_name, ResourceType.folder, ActionType.RENAME, changedFolder.microtime, 0, "", "", folderPath);
                return;
            }

            // The target is the current parent's path plus the server name, and the source is the
            // folder's current local path. Both go through the same path cleaning so they can be
            // compared by the queue.
            string correctPath = StringUtil.cleanIllegalPathChars(_fileManagement.syncPathToFileSystemPath(parentFolderPath).TrimEnd('\\') + "\\" + changedFolder.resource_name, false);
            string originalPath = StringUtil.cleanIllegalPathChars(_fileManagement.syncPathToFileSystemPath(folderPath), false);

            Thread.Sleep(2);
            _queueMarshal.addIncomingAction(changedFolder.resource_id, changedFolder.parent_resource, changedFolder.resource_name, ResourceType.folder, ActionType.RENAME, changedFolder.microtime, 0, "", originalPath, correctPath);
        }

        /// <summary>
        /// Exceptions from either Dispose are swallowed, so a failure in one does not stop the
        /// other or the release of the queue reference.
        /// </summary>
        public void Dispose()
        {
            if (this._fileManagement != null)
            {
                try { this._fileManagement.Dispose(); }
                catch (Exception e) { }
            }
            if (this._client != null)
            {
                try { this._client.Dispose(); }
                catch (Exception e) { }
            }
            this._queueMarshal = null;
        }
    }
}
