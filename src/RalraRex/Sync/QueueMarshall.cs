/****************************************************
 *  This class aims to centralise manipulations
 *  to queues including checks of the current
 *  state of the queues to avoid race conditions
 *  
 *  It does does not provide the executions queue
 *  with its interface. One can assume that a
 *  middle man process will be executing actions
 *  on the remote server and calling the relevant
 *  methods of this class
 *  
 *  Additionally a queue indexer can be built on
 *  top of it as long as it doesnt modify any
 *  queue tables
 *  
 ****************************************************/
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using RalraRex;
using RalraRex.DatabaseV2;
using RalraRex.Database;
using RalraRex.InterApp.Remoting.ClientServer;
using RalraRex.InterApp.Remoting.RemotedObjects;
using RalraRex.Exceptions;

using EvveLio.Request.RequestObjects;
using MellaTix.Utilities;
using RalraRex.RemoteData.FileManagement;

namespace RalraRex.Sync
{
    /// <summary>
    /// Queue rows live in the queues database; this class only adds, checks and removes rows there
    /// and leaves running the actions to another process.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class QueueMarshall
    {
        private Initiator _initiator;

        private FileManagement _fileManagent;

        /// <summary>
        /// The initiator is written into every up, inAction and outAction row it inserts, and
        /// EVENTOR alone raises the file-too-large signal.
        /// </summary>
        public QueueMarshall(Initiator initiator)
        {
            this._initiator = initiator;
            _fileManagent = new FileManagement(EvveLio.Request.RequestObjects.DataSet.sync);
        }

        public int DownloadQueueCount()
        {
            return StandardQueries.countOnly("SELECT Count(*) FROM down", DB.queues);
        }

        #region add methods

        /// <summary>
        /// add files present on remote server to download queue to be made available locally
        /// doesnt create a leading directory
        /// </summary>
        /// <param name="resourceId">UID from the remote server</param>
        /// <param name="parentResourceId">UID of the parent folder on the remote server</param>
        /// <param name="size">file size in bytes</param>
        /// <param name="name">new filename on the remote server</param>
        /// <param name="checksum">SHA256 of the file</param>
        /// <param name="mtime">Updated time in DateTimeOffset.ToUnixTimeMilliseconds()</param>
        public void addToDownloadQueue(string resourceId, string parentResourceId, long size, string name, string checksum, double mtime)
        {
            if (!RalraRex.ResourceLimits.ResourceLimits.syncLicenseCheck())
            {
                return;
            }
            // A file with a pending upload is not added to downloads, so a local change is not
            // overwritten by the remote copy.
            if ((resourceQueueState(resourceId) & QueueMarshall.QueueState.UPLOAD) == QueueMarshall.QueueState.UPLOAD)
            {
                // dont add to downloads while pending upload
                return;
            }

            // Any pending incoming action on the same resource is dropped first, so the download
            // takes its place.
            StandardQueries.executeNonQuery(string.Format("DELETE FROM inAction WHERE resourceId = '{0}';", DBUtils.sqliteEscapeString(resourceId)), DB.queues);

            string sqlQuery = string.Format("INSERT INTO down (resourceId, size, parentResourceId, name, checksum, mtime) VALUES ('{0}', {1}, '{2}', '{3}', '{4}', {5});",
                DBUtils.sqliteEscapeString(resourceId), size, DBUtils.sqliteEscapeString(parentResourceId), DBUtils.sqliteEscapeString(StringUtil.cleanIllegalFileChars(name)), DBUtils.sqliteEscapeString(checksum), mtime);
            
            StandardQueries.executeNonQuery(sqlQuery, DB.queues);
        }

        /// <summary>
        /// add files on local the machine to upload queue
        /// doesnt create a leading directory
        /// </summary>
        /// <param name="filePath">absolute path to the file</param>
        public void addToUploadQueue(string filePath)
        {
            if (!RalraRex.ResourceLimits.ResourceLimits.syncLicenseCheck())
            {
                return;
            }

            if (!File.Exists(filePath))
            {
                return;
            }

            FileInfo fii = new FileInfo(filePath);
            // A file larger than the remaining sync space is not queued; the out-of-space setting
            // is set to "true" and the skip is logged.
            if (fii.Length > RalraRex.ResourceLimits.ResourceLimits.syncSpaceRemaining())
            {
                if (_initiator == Initiator.EVENTOR)
                {
                    SingleInstanceServers.commands.signalFileTooLarge(filePath, FileTooLargeEventArgs.Dataset.SYNC);
                }
                Settings.SetValue(Settings.SettingKey.SyncFolderOutOfSpace, "true");
                Utilities.Logger.logMessage("not adding to upload queue: low space! file=" + filePath, Utilities.Logger.LogFile.QUEUE_MARSHALL);
                return;
            }
            string resourceId = _fileManagent.getResourceIdByPath(filePath);

            //Don't add if ismodified is false
            List<Object> list = DatabaseV2.CollectionQueries.GetQueryResult("SELECT * FROM file_journal WHERE resourceId='" + DBUtils.sqliteEscapeString(resourceId) + "'", DatabaseV2.DB.file_cache, typeof(DatabaseV2.file_journal));
            if (list.Count > 0)
            {
                var cacheItem = list[0] as file_journal;
                long cachedMtime = cacheItem.mtime;
                DateTime currentWriteTime = File.GetLastWriteTime(filePath);
                // ToBinary gives the local write time as a binary DateTime value, and it is
                // compared with the stored journal mtime; both must use the same form or the check
                // is meaningless.
                long mtime = currentWriteTime.ToBinary();
                // An equal or newer journal time means the file is unchanged since it was last
                // recorded, so no upload is queued.
                if (cachedMtime >= mtime)
                {
                    //not modified
                    return;
                }
            }

            // The path is passed as well, so upload and outgoing-action rows that have a path but
            // no resourceId are also found.
            if ((resourceQueueState(resourceId, filePath) & QueueMarshall.QueueState.DOWNLOAD) == QueueMarshall.QueueState.DOWNLOAD)
            {
                // download action only present upon upload if two clients add the same path at the same time
                // very unlikely, but possible so we delete download rows if the file is being uploaded
                if (!String.IsNullOrEmpty(resourceId)) //we should only expunge download if we know which resource we have been downloading
                    expungeDown(resourceId);
            }

            // Size stays 0 if the file cannot be read here, for example if it was removed after
            // the checks above.
            long size = 0;
            FileInfo fi;
            try
            {
                fi = new FileInfo(filePath);
                size = fi.Length;
            }
            catch (Exception e)
            { }
            string sqlQuery = string.Format("INSERT INTO up (initiatedBy, resourceId, size, filePath) VALUES ({0}, '{1}', {2}, '{3}');", (int)_initiator, DBUtils.sqliteEscapeString(resourceId), size, DBUtils.sqliteEscapeString(filePath));

            StandardQueries.executeNonQuery(sqlQuery, DB.queues);
        }

        /// <summary>
        /// add an action to be performed on the local machine - done after an action has been
        /// invoked remotely
        /// </summary>
        /// <param name="resourceId">UID from the remote server</param>
        /// <param name="parentResourceId">UID of the parent from the remote server</param>
        /// <param name="name">new filename</param>
        /// <param name="resourceType">File/folder</param>
        /// <param name="actionType">COPY/MOVE/RENAME/UPDATE/DELETE</param>
        /// <param name="mtime">Updated time in DateTimeOffset.ToUnixTimeMilliseconds() in UTC</param>
        /// <param name="size">File size in bytes</param>
        /// <param name="checksum">SHA256 of the file</param>
        /// <param name="oldPath">previous value of 'name'</param>
        /// <param name="newPath">new value of 'name'</param>
        public void addIncomingAction(string resourceId, string parentResourceId, string name, ResourceType resourceType, ActionType actionType, double mtime, long size, string checksum, string oldPath = "", string newPath = "")
        {
            if (!RalraRex.ResourceLimits.ResourceLimits.syncLicenseCheck())
            {
                return;
            }

            // The state is NONE only when no queue holds the resource; any other flag set means it
            // is queued somewhere.
            QueueState state = resourceQueueState(resourceId);
            if ((state != QueueState.NONE) && (actionType != ActionType.DELETE))
            {
                // dont execute any actions if files are actively in queue
                // (only delete command can override this)
                return;
            }

            // Even a DELETE is dropped if an incoming action is already queued, because the server
            // may send the same action more than once.
            if ((state & QueueState.INACTION) == QueueState.INACTION)
            {
                // dont execute duplicate inactions, server may send more than one action
                return;
            }

            string sqlQuery = string.Format("INSERT INTO inAction (initiatedBy, actionType, resourceId, name, resourceType, oldPath, newPath, mtime, parentResourceId, checksum, size) VALUES ({0},{1},'{2}','{3}',{4},'{5}','{6}',{7},'{8}','{9}',{10});",
                                           (int)_initiator, (int)actionType, DBUtils.sqliteEscapeString(resourceId), DBUtils.sqliteEscapeString(name), (int)resourceType, DBUtils.sqliteEscapeString(oldPath), DBUtils.sqliteEscapeString(newPath), mtime, DBUtils.sqliteEscapeString(parentResourceId), DBUtils.sqliteEscapeString(checksum), size);

            StandardQueries.executeNonQuery(sqlQuery, DB.queues);
        }

        /// <summary>
        /// add an action to be performed by the app
        /// </summary>
        /// <param name="resourceType">File/folder</param>
        /// <param name="actionType">COPY/MOVE/RENAME/UPDATE/DELETE</param>
        /// <param name="newPath">new value of 'name'</param>
        /// <param name="oldPath">previous value of 'name'</param>
        /// <param name="resourceId">UID from the remote server</param>
        public void addOutgoingAction(ResourceType resourceType, ActionType actionType, string newPath, string oldPath, string resourceId = "")
        {
            if (!RalraRex.ResourceLimits.ResourceLimits.syncLicenseCheck())
            {
                return;
            }
            string resourceIdAcq = "";
            // Only DELETE needs a resourceId, because the local path may no longer show what was
            // there; other actions keep resourceIdAcq empty.
            if (actionType == ActionType.DELETE)
            {
                //in case of delete outgoing actions the new path is where the resource was deleted from
                //there may be no folder there if the remote resource was a folder
                //so resourceID should come as prop for DELETE actions

                if (String.IsNullOrEmpty(resourceId))
                {
                    //if it comes empty from the caller then we need to try and fetch it from fMan.
                    //if not found and action type DELETE then we dont add the action
                    resourceIdAcq = _fileManagent.getResourceIdByPath(newPath);
                    // When no id can be found, an outgoing action already queued at this path is
                    // turned into a DELETE for that path instead of adding a new row.
                    if (String.IsNullOrEmpty(resourceIdAcq) && (actionType == ActionType.DELETE))
                    {
                        resourceIdAcq = StandardQueries.executeScalarString(string.Format("SELECT resourceId FROM outAction WHERE newPath = '{0}';", DBUtils.sqliteEscapeString(newPath)), DB.queues);
                        StandardQueries.executeNonQuery(string.Format("UPDATE outAction SET actionType = {0}, oldPath = '{1}', newPath = '{1}', resourceId = '{2}' WHERE newPath = '{1}';",
                            (int)actionType, DBUtils.sqliteEscapeString(newPath), DBUtils.sqliteEscapeString(resourceIdAcq)), DB.queues);
                        return;
                    }
                }
                else
                {
                    resourceIdAcq = resourceId;
                }

                if (String.IsNullOrEmpty(resourceIdAcq))
                {
                    Utilities.Logger.logMessage("adding outgoing action halted - no resourceId for: " + oldPath + "||" + newPath, Utilities.Logger.LogFile.QUEUE_MARSHALL);
                    return;
                }
            }
           
            // When the resource is queued for download, the download is dropped and no outgoing
            // action is queued.
            if ((resourceQueueState(resourceIdAcq, newPath) & QueueMarshall.QueueState.DOWNLOAD) == QueueMarshall.QueueState.DOWNLOAD)
            {
                expungeDown(resourceIdAcq);
                return;
            }

            string sqlQuery = string.Format("INSERT INTO outAction (initiatedBy, actionType, resourceId, resourceType, oldPath, newPath) VALUES ({0},{1},'{2}',{3},'{4}','{5}')",
                                            (int)_initiator, (int)actionType, DBUtils.sqliteEscapeString(resourceIdAcq), (int)resourceType, DBUtils.sqliteEscapeString(oldPath), DBUtils.sqliteEscapeString(newPath));

            StandardQueries.executeNonQuery(sqlQuery, DB.queues);
        }
        #endregion

        #region queue states
        /// <summary>
        /// NONE is 1, not 0, so a found state always still has the NONE bit set; check other states
        /// with a mask, not by comparing to NONE.
        /// </summary>
        [Flags]
        public enum QueueState
        {
            NONE = 1,
            INACTION = 2,
            OUTACTION = 4,
            DOWNLOAD = 8,
            UPLOAD = 16
        }

        /// <summary>
        /// searches queues for actions against a single resource
        /// </summary>
        /// <param name="resourceId">UID of the resource from the remote server</param>
        /// <param name="filePath">path of the file used to query queues that dont have resourceIds (AbsolutePath)</param>
        /// <returns></returns>
        public QueueState resourceQueueState(string resourceId, string filePath = "")
        {
            // The length check stops an empty path from matching every row that has an empty
            // newPath.
            string whereStatement = string.Format("resourceId='{0}' OR (newPath = '{1}' AND length('{1}')!=0)", DBUtils.sqliteEscapeString(resourceId), DBUtils.sqliteEscapeString(filePath));
            QueueState queueState = QueueState.NONE;

            if (StandardQueries.countOnly(QF.select("inAction", "Count(*)", whereStatement, ""), DB.queues) != 0)
            {
                queueState = QueueState.INACTION;
            }

            if (StandardQueries.countOnly(QF.select("outAction", "Count(*)", whereStatement, ""), DB.queues) != 0)
            {
                queueState |= QueueState.OUTACTION;
            }

            // Download rows are matched by resourceId only.
            whereStatement = string.Format("resourceId='{0}'", DBUtils.sqliteEscapeString(resourceId));

            if (StandardQueries.countOnly(QF.select("down", "Count(*)", whereStatement, ""), DB.queues) != 0)
            {
                queueState |= QueueState.DOWNLOAD;
            }

            whereStatement = string.Format("resourceId='{0}' OR (filePath = '{1}' AND length('{1}')!=0)", DBUtils.sqliteEscapeString(resourceId), DBUtils.sqliteEscapeString(filePath));
            if (StandardQueries.countOnly(QF.select("up", "Count(*)", whereStatement, ""), DB.queues) != 0)
            {
                queueState |= QueueState.UPLOAD;
            }

            return queueState;
        }

        #endregion

        /// <summary>
        /// clears all queue tables used by SCS
        /// </summary>
        public void clearAllQueues()
        {
            string[] tables = { "inAction", "outAction", "up", "down" };

            foreach (string table in tables)
            {
                StandardQueries.executeNonQuery("DELETE FROM " + table, DB.queues);
            }
        }

        #region single entry removal

        private int expungeInAction(long resId)
        {
            string whereExt = string.Format("resourceId = '{0}'", resId);
            return expungFromTable("inAction", whereExt);
        }

        private int expungeOutAction(long resId, string path)
        {
            string whereExt = string.Format("resourceId = '{0}' OR (newPath = '{1}' AND newPath != '')", resId, DBUtils.sqliteEscapeString(path));
            return expungFromTable("outAction", whereExt);
        }

        private int expungeDown(string resId)
        {
            string whereExt = string.Format("resourceId = '{0}'", DBUtils.sqliteEscapeString(resId));
            return expungFromTable("down", whereExt);
        }

        private int expungeUp(long resId, string path)
        {
            string whereExt = string.Format("resourceId = '{0}' OR (newPath = '{1}' AND newPath != '')", resId, DBUtils.sqliteEscapeString(path));
            return expungFromTable("up", whereExt);
        }

        private int expungFromTable(string table, string where)
        {
            string sqlQuery = string.Format("DELETE FROM {0} WHERE {1};", table, where);
            return StandardQueries.executeNonQuery(sqlQuery, DB.queues);
        }

        #endregion

        /// <summary>
        /// The indexer waits while any of the four queue tables has a row.
        /// </summary>
        public bool indexerShouldWait()
        {
            int queueItems = 0;
            queueItems += StandardQueries.countOnly("SELECT Count(*) FROM inAction", DB.queues);
            queueItems += StandardQueries.countOnly("SELECT Count(*) FROM down", DB.queues);
            queueItems += StandardQueries.countOnly("SELECT Count(*) FROM outAction", DB.queues);
            queueItems += StandardQueries.countOnly("SELECT Count(*) FROM up", DB.queues);

            if (queueItems > 0)
            {
                return true;
            }

            return false;
        }

        public void Dispose()
        {
            if (_fileManagent != null)
                _fileManagent.Dispose();
        }   
    }
}
