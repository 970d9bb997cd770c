using System;
using System.Collections.Generic;
using System.Linq;
using CyteRix.RemoteData.Backup;
using EvveLio.Request.RequestObjects;
using EvveLio.Request.RequestObjects.Drive;
using RalraRex.Utilities;

namespace RalraRex
{
    /// <summary>
    /// The web API client of this device: the account and device come from the settings.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ALTANIXClient : EvveLio.Client, IDisposable
    {
        public PathUtils PathUtils { get; private set; }

        public ALTANIXClient()
            : this(SystemInfo.getResourceDir(), DataSet.backup, false)
        {
        }

        public ALTANIXClient(string workingDir, DataSet dataset, bool useRRS)
            : base(Settings.GetSetting(Settings.SettingKey.ApiToken).value, "", workingDir, dataset, useRRS, "", EvveLio.Request.RequestConfig.Protocol)
        {
            long id = 0;
            long.TryParse(Settings.GetSetting(Settings.SettingKey.UserID).value, out id);
            userId = id;
            deviceId = Settings.GetSetting(Settings.SettingKey.ComputerSourceID).value;
            PathUtils = new PathUtils(this);
        }

        public ExternalDriveListResponse getExternalDriveList()
        {
            return new ExternalDriveListRequest().execute(accessToken, tokenSecret, userId).result;
        }

        public ExternalDriveCreateResponse sendExternalDeviceDetails(ExternalDriveCreateRequest request)
        {
            return request.execute(accessToken, tokenSecret, userId).result;
        }

        public DeviceUpdateResponse setDeviceSettings(string deviceName, DeviceType deviceType)
        {
            return setDeviceSettings(deviceName, deviceType, EvveLio.Request.RequestConfig.APP_VERSION);
        }

        /// <summary>
        /// Reports the files the backup could not read, their paths separated by '|'.
        /// </summary>
        public void sendRiskFiles(BackupQueueItem[] files)
        {
            sendRiskFiles(string.Join("|", files.Select(f => f.filePath).ToArray()));
        }
    }

    /// <summary>
    /// Local paths and their form in file_journal: "{source:DEVICEID}\" before the local parent
    /// folder, a backslash, then the name.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PathUtils
    {
        private static readonly char[] separators = { '\\', '/' };
        private readonly ALTANIXClient client;

        public PathUtils(ALTANIXClient client)
        {
            this.client = client;
        }

        private string prefix
        {
            get { return "{source:" + client.deviceId + "}\\"; }
        }

        public string convertToRemotePath(string filePath)
        {
            return prefix + System.IO.Path.GetDirectoryName(filePath).TrimEnd('\\') + "\\" + System.IO.Path.GetFileName(filePath);
        }

        public string convertToFileSystemPath(string remotePath)
        {
            string path = remotePath.Substring(remotePath.IndexOf("}\\") + 2);
            int split = path.LastIndexOf('\\');
            string folder = path.Substring(0, split);
            string name = path.Substring(split + 1);
            return folder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? folder + name : folder + System.IO.Path.DirectorySeparatorChar + name;
        }

        /// <summary>
        /// The journal's path column of a folder: the remote form of everything before its name.
        /// </summary>
        public string getParentPath(string folderPath)
        {
            return prefix + folderPath.Substring(0, folderPath.LastIndexOfAny(separators) + 1);
        }

        /// <summary>
        /// The nearest folder above a file (or the folder itself) that file_journal knows, with the
        /// folders still missing below it; the file system root stands for the device's root folder.
        /// </summary>
        public NearestParentResult nearestKnownFolder(string path, bool pathIsFolder)
        {
            string folder = (pathIsFolder ? path : System.IO.Path.GetDirectoryName(path)).TrimEnd('\\');
            string root = System.IO.Path.GetPathRoot(folder).TrimEnd('\\');
            string candidate = folder;
            string resourceId = null;
            using (DataController dc = DatabaseV2.StandardQueries.getControllerFromType(DatabaseV2.DB.file_cache))
            {
                while (candidate.Length > root.Length)
                {
                    using (var cmd = dc.GetEmptyCommand())
                    {
                        cmd.CommandText = "SELECT resourceId FROM file_journal WHERE path || fileName = @path";
                        cmd.Parameters.AddWithValue("@path", prefix + candidate);
                        resourceId = cmd.ExecuteScalar() as string;
                    }
                    if (resourceId != null) break;
                    candidate = candidate.Substring(0, Math.Max(candidate.LastIndexOfAny(separators), 0));
                }
            }
            if (resourceId == null)
            {
                candidate = root;
                resourceId = client.rootResourceId;
            }
            return new NearestParentResult
            {
                nearestParentPath = candidate,
                nearestParentResourceId = resourceId,
                nearestParentChildFolders = folder.Substring(candidate.Length).Split(separators, StringSplitOptions.RemoveEmptyEntries)
            };
        }
    }
}
