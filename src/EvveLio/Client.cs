/*
 * Wraps a remote storage service's request API for one account, together with the file upload,
 * delta and download steps built on it. Most methods build a request object, run it with
 * accessToken, tokenSecret and userId, and return its result. An upload checks whether the content
 * key already exists, sends the data through UploadUtility to the bucket named in the cached
 * credentials, confirms it with an upload-complete request, and then stores the file record or
 * adds a version to it. The dataset chosen at construction selects the file accessor, the root
 * resource and the dataset sent with requests. Upload credentials are cached statically for all
 * instances, while the token secret and root resource id load lazily on first read.
 */
namespace EvveLio
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EvveLio.Request;
    using EvveLio.DataTransfer;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using EvveLio.Request.RequestObjects;
    using System.Net;
    using Amazon.S3;
    using Amazon.S3.Model;
    using System.ComponentModel;
    using System.Reflection;
    using System.IO;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using EvveLio.Utilities;

    [ComVisible(false)]
    public class Client
    {
        /// <summary>
        /// Cached secret. It stays null until the getter loads or creates one, or a caller assigns
        /// one.
        /// </summary>
        private string _tokenSecret = null;
        /// <summary>
        /// Thread count given to multipart uploaders, for example 8 on a 4-processor machine. Only
        /// getMultiPartUploader passes it; UploadFile and UploadDelta build UploadUtility without
        /// it.
        /// </summary>
        private int _uploadThreadCount = Environment.ProcessorCount * 2;

        /// <summary>
        /// Only a starting value, because the third constructor, which every constructor path
        /// reaches, assigns the storage class.
        /// </summary>
        private S3StorageClass _storageClass = S3StorageClass.ReducedRedundancy;

        public string accessToken { get; set; }

        public string tokenSecret
        {
            get
            {
                // Assigning an empty string through the setter does not stick: the next read sees
                // it as empty and loads from disk again.
                string tsec = "";

                if (!String.IsNullOrEmpty(_tokenSecret))
                {
                    return _tokenSecret;
                }

                // The secret file sits in a Config folder beside the running assembly. TrimEnd
                // stops a doubled separator, so "C:\App\" and "C:\App" both give
                // "C:\App\Config\api.ts".
                string dir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location).TrimEnd('\\') + "\\Config";
                string file = dir + "\\api.ts";

                try
                {
                    if (File.Exists(file))
                    {
                        using (StreamReader sr = new StreamReader(file))
                        {
                            // The file holds the secret in protected form, and StringProtect
                            // reverses that with the same label used when writing it.
                            tsec = StringProtect.unprotect(sr.ReadToEnd(), "tsec");

                            // A decoded value shorter than 10 characters is not accepted. The code
                            // then falls through and replaces the file with a new secret.
                            if (tsec.Length >= 10)
                            {
                                _tokenSecret = tsec;
                                return _tokenSecret;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Reached when the file is missing, unreadable or too short. An MD5 of a fresh
                // GUID string gives a new value each time this runs.
                tsec = EvveLio.Utilities.Hash.MD5(Guid.NewGuid().ToString());

                // The value is cached before the write is attempted, so a failed write still
                // leaves this process with a usable secret. Only the persisted copy is lost.
                _tokenSecret = tsec;

                try
                {
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }

                    // Writing the secret back lets later runs read the same value instead of
                    // generating another.
                    File.WriteAllText(file, StringProtect.protect(tsec, "tsec"));
                }
                catch (Exception)
                {
                }

                return _tokenSecret;
            }
            set
            {
                _tokenSecret = value;
            }
        }

        public string username { get; set; }
        public string appNameKey { get; set; }
        public long userId { get; set; }
        /// <summary>
        /// Re-raised from asyncDownloader with this Client as the sender. Only downloads started by
        /// downloadResourceAsync report here.
        /// </summary>
        public event DownloadProgressChangedEventHandler progressChanged;
        public event AsyncCompletedEventHandler downloadComplete;

        /// <summary>
        /// One downloader per client, created and wired in the third constructor. It is shared by
        /// all async downloads and by tryCancelAsyncDownload.
        /// </summary>
        private DataTransfer.Downloader asyncDownloader;


        public string workingDirectory
        {

            get
            {
                return DataTransfer.FileManager.getWorkingDir();
            }

            set
            {
                // A path that does not exist is ignored without error, so the previous working
                // directory stays in effect.
                if (!Directory.Exists(value))
                {
                    return;
                }

                DataTransfer.FileManager.setWorkingDir(value);
            }
        }

        private string _rootResourceId;
        public string rootResourceId
        {
            get
            {
                // The id is fetched on first read. createRootResource swallows its own errors, and
                // this catch covers anything else, so the getter can still return null or empty,
                // for example when accessToken is not set yet.
                if (String.IsNullOrEmpty(_rootResourceId))
                {
                    try
                    {
                        createRootResource();
                    }
                    catch
                    {
                    }
                }
                return _rootResourceId;
            }
            set
            {
                _rootResourceId = value;
            }
        }

        private DataSet _dataset;
        public DataSet dataset
        {
            get { return _dataset; }
        }

        /// <summary>
        /// Built from _dataset by VSS.FileAccessorFactory and passed to every UploadUtility and
        /// hashing call. It must be rebuilt whenever _dataset changes.
        /// </summary>
        private VSS.IFileAccessor fileAccessor;

        /// <summary>
        /// Static, so one credential set is shared by every Client in the process, whichever token
        /// fetched it.
        /// </summary>
        static private UploadCredentialsResponse _uploadCredentials;

        public static UploadCredentialsResponse getUploadCredentials(string token, string tokenSecret, long userId, bool forceCredentialUpdate)
        {

            // Refreshes when forced, when nothing is cached, or when fewer than 30 minutes of
            // validity remain. For example, an expiry 20 minutes after DateTime.Now triggers a new
            // request, while one 45 minutes away reuses the cached response.
            if (forceCredentialUpdate || _uploadCredentials == null || ((_uploadCredentials.expiry - DateTime.Now).TotalMinutes < 30))
            {
                _uploadCredentials = new UploadCredentialsRequest().execute(token, tokenSecret, userId).result;
            }

            return _uploadCredentials;
        }
        public UploadCredentialsResponse getUploadCredentials(bool foreceCredentialUpdate)
        {
            // Reading tokenSecret here can create or read the secret file on the first call.
            return getUploadCredentials(this.accessToken, this.tokenSecret, userId, foreceCredentialUpdate);

        }
        /// <summary>
        /// Chains to the constructor that sets up a backup client, then overwrites the dataset.
        /// Note that its protocol default is "http", which it passes on instead of the chained
        /// constructor's "https" default.
        /// </summary>
        public Client(string clientToken, string appNameKey, string workingDirectory, DataSet dataset, bool useRRS, string rootResourceId = "", string protocol = "http")
            : this(clientToken, appNameKey, workingDirectory, useRRS, protocol)
        {
            this._rootResourceId = rootResourceId;
            this._dataset = dataset;

            // The accessor must be rebuilt after _dataset is assigned. Otherwise it would stay
            // bound to the backup dataset set by the chained constructor.
            this.fileAccessor = VSS.FileAccessorFactory.getFileAccessor(this._dataset);
        }

        /// <summary>
        /// The useRRS flag picks reduced redundancy or standard storage for every upload below.
        /// </summary>
        public Client(string clientToken, string appNameKey, string workingDirectory, bool useRRS, string protocol = "https")
            : this(workingDirectory, useRRS ? S3StorageClass.ReducedRedundancy : S3StorageClass.Standard, protocol)
        {

            this.accessToken = clientToken;
            this.appNameKey = appNameKey;

        }

        /// <summary>
        /// Every constructor path runs this one. It defaults to the backup dataset and wires the
        /// downloader events.
        /// </summary>
        public Client(string workingDirectory, S3StorageClass storageClass, string protocol = "http")
        {

            _storageClass = storageClass;

            this._dataset = DataSet.backup;
            this.fileAccessor = VSS.FileAccessorFactory.getFileAccessor(this._dataset);

			// Goes through the property setter, so a directory that does not exist leaves the
			// FileManager working directory unchanged.
			this.workingDirectory = workingDirectory;

            // Assigned through the type, not stored per client, so constructing another Client
            // changes the protocol used by every client.
            RequestConfig.Protocol = protocol;

            asyncDownloader = new DataTransfer.Downloader();
            // Subscribes private handlers that forward to this Client's public events. Subscribers
            // to those events see the Client as the sender.
            asyncDownloader.downloadComplete += new AsyncCompletedEventHandler(asyncDownloader_downloadComplete);
            asyncDownloader.progressChanged += new DownloadProgressChangedEventHandler(asyncDownloader_progressChanged);

        }

        public void Dispose() { }


        /// <summary>
        /// Always makes a fresh request, and neither reads nor updates the static credential cache.
        /// </summary>
        public UploadCredentialsResponse getS3UploadCredentials()
        {
            return new UploadCredentialsRequest().execute(this.accessToken, this.tokenSecret, userId).result;
        }
        public GridPingResponse pingGrid()
        {
            return new GridPingRequest().execute(this.accessToken, this.tokenSecret, this.userId).result;
        }

        public InitiateBackupResponse InititateBackup(BackupType backupType)
        {
            return new InitiateBackupRequest(null, backupType).execute(this.accessToken, this.tokenSecret, this.userId).result;
        }

        public SetBackupStateResponse setBackupState(string currentBackupId, BackupStatus backupStatus, int percent, string comment, long addedFiles, long changedFiles, long addedFolders, long changedFolders)
        {

            // The counts go to the request in the order added files, added folders, changed files,
            // changed folders. That differs from this method's parameter order.
            SetBackupStateRequest request = new SetBackupStateRequest(currentBackupId, backupStatus, percent, comment, addedFiles, addedFolders, changedFiles, changedFolders);
            return request.execute(this.accessToken, this.tokenSecret, this.userId).result;
        }

        internal void createRootResource()
        {

            // Does nothing without an access token or when an id is already set. A request failure
            // is swallowed and leaves _rootResourceId empty.
            if (!String.IsNullOrEmpty(this.accessToken) && String.IsNullOrEmpty(this._rootResourceId))
            {

                string machineId = this.deviceId;

                try
                {
                    Response<RootResourcesResponse> response = new RootResourcesRequest().execute(this.accessToken, this.tokenSecret, this.userId);
                    // Sync clients take sync_root. Backup and any other dataset value take
                    // device_root.
                    switch (this._dataset)
                    {
                        case DataSet.backup:
                            this._rootResourceId = response.result.device_root;
                            break;

                        case DataSet.sync:
                            this._rootResourceId = response.result.sync_root;
                            break;

                        default:
                            this._rootResourceId = response.result.device_root;
                            break;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public FolderCreateResponse createFolders(List<FolderCreateRequestItem> folders)
        {
            FolderCreateRequest request = new FolderCreateRequest(this._dataset,folders);
            return request.execute(this.accessToken, this.tokenSecret, this.userId).result;
        }

        public FileDataCheckResponse fileDataCheck(List<String> keysToCheck)
        {
            FileDatacheckRequest request = new FileDatacheckRequest(keysToCheck);
            return request.execute(this.accessToken, this.tokenSecret, this.userId).result;
        }

        public UploadUtility getMultiPartUploader(string filePath, long size, string objectKey, string checksum)
        {

            UploadCredentialsResponse uCreds = this.getUploadCredentials(false);
            // Unlike UploadFile, this only builds the uploader. The caller starts the upload, must
            // send the completion request itself, and chooses the object key.
            UploadUtility uploadUtility = new UploadUtility(filePath, size, uCreds.upload_bucket, objectKey, _storageClass,
                this.accessToken, this.tokenSecret, userId, this.fileAccessor, checksum, _uploadThreadCount);

            return uploadUtility;

        }

        public UploadCompleteResponse completeUploads(List<UploadCompleteRequestItem> uploads)
        {
            UploadCompleteRequest request = new UploadCompleteRequest(uploads);
            return request.execute(this.accessToken, this.tokenSecret, this.userId).result;
        }

        public FileStoreResponse commitFileStore(List<FileStoreItem> files)
        {
            FileStoreRequest request = new FileStoreRequest(files, this.dataset);
            return request.execute(this.accessToken, this.tokenSecret, this.userId).result;
        }

        public FileStoreVersionResponse commitFileDeltaStore(List<FileStoreVersionRequestItem> files)
        {
            FileStoreVersionRequest request = new FileStoreVersionRequest(files, this.dataset);
            return request.execute(this.accessToken, this.tokenSecret, this.userId).result;
        }


        public FileStoreResponseItem uploadFile(string filePath, string parentResourceId, string sigHash, string checksum, long size)
        {
            return UploadFile(filePath, parentResourceId, this.deviceId, sigHash, checksum, size);
        }

        /// <summary>
        /// Checks for the content first and uploads only when the server lacks it, then stores the
        /// file record. When that record already exists, it falls back to adding a version.
        /// </summary>
        internal FileStoreResponseItem UploadFile(string filePath, string parentResourceId, string deviceId, string sigHash, string checksum, long size)
        {

            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException();
            }

            string fileName = Path.GetFileName(filePath);

            List<string> sigCheckList = new List<string>();
            // The content key is the checksum and the signature hash joined by a dot, for example
            // "abc" and "def" give "abc.def". The same key is used for the check, the upload
            // object and the completion request.
            sigCheckList.Add(checksum + "." + sigHash);

            FileDatacheckRequest request = new FileDatacheckRequest(sigCheckList);
            Response<FileDataCheckResponse> response = request.execute(this.accessToken, this.tokenSecret, this.userId);

            // When the key is found, the upload and the completion request are skipped, and the
            // code goes straight to storing the file record.
            if (!response.result.check_results[0].found)
            {

                UploadCredentialsResponse uCreds = this.getUploadCredentials(false);
                UploadUtility uploadUtility = new UploadUtility(filePath, size, uCreds.upload_bucket, checksum + "." + sigHash, _storageClass,
                    this.accessToken, this.tokenSecret, userId, this.fileAccessor, checksum);

                IAsyncResult iasync = uploadUtility.BeginUpload(null, null);
                // Blocks until the upload finishes, so this method is synchronous even though
                // UploadUtility works asynchronously.
                iasync.AsyncWaitHandle.WaitOne();

                UploadCompleteRequest uploadCompleteRequest = new UploadCompleteRequest(new List<UploadCompleteRequestItem>() { new UploadCompleteRequestItem(checksum + "." + sigHash, uploadUtility.bucketName, size, checksum, uploadUtility.usedMultiParts) });
                
                // Only an explicit fail result throws. Any other operation result carries on to
                // storing the file record.
                if (uploadCompleteRequest.execute(this.accessToken, this.tokenSecret, this.userId).result.upload_results[0].operation_result == OperationResult.fail)
                {
                    throw new Exception("Failed to complete upload");
                }
            }

            List<FileStoreItem> fileStoreItems = new List<FileStoreItem>();
            // The dataset is sent as the text "backup" for a backup client and "sync" for any
            // other dataset.
            fileStoreItems.Add(new FileStoreItem("a0", fileName, parentResourceId, size, checksum, sigHash, this._dataset==DataSet.backup?"backup":"sync", filePath));

            FileStoreRequest fileStoreRequest = new FileStoreRequest(fileStoreItems, this.dataset);

            FileStoreResponse fileStoreResponse = fileStoreRequest.execute(this.accessToken, this.tokenSecret, this.userId).result;
            // A 412 code on the store result leads to a version request against the resource_id
            // returned in that same result, with the new size, checksum and signature hash.
            if (fileStoreResponse.files[0].error.code == 412)
            {

                //delta an already exisitng file
                List<FileStoreVersionRequestItem> fileDeltaItems = new List<FileStoreVersionRequestItem>();
                fileDeltaItems.Add(new FileStoreVersionRequestItem("a1", fileStoreResponse.files[0].resource_id, false, null, null, null, null, size, checksum, sigHash));
                FileStoreVersionRequest fileStoreVersionRequest = new FileStoreVersionRequest (fileDeltaItems, this._dataset);

                FileStoreVersionResponse fileStoreVersionResponse = fileStoreVersionRequest.execute(this.accessToken, this.tokenSecret, this.userId).result;
                if (fileStoreVersionResponse.files[0].error.code == 200)
                {
                    // On a 200 version result, the store item's error is rewritten to 200 with an
                    // empty message, so the caller sees success. If the version request does not
                    // return 200, the original 412 item is returned.
                    fileStoreResponse.files[0].error.code = 200;
                    fileStoreResponse.files[0].error.message = "";
                    return fileStoreResponse.files[0];
                }
            }

            return fileStoreResponse.files[0];

        }

        public FileStoreVersionResponseItem uploadDelta(string filePath, string resourceId, byte[] oldSignature, string storedChecksum, string checksum, string signatureFile, long fileSize)
        {
            return UploadDelta(filePath, resourceId, oldSignature, storedChecksum, checksum, signatureFile, fileSize);
        }

        /// <summary>
        /// Builds a delta of the local file against the old signature, uploads it under a key made
        /// of its own hashes, confirms the upload, then records a new version of resourceId that
        /// refers to that delta.
        /// </summary>
        internal FileStoreVersionResponseItem UploadDelta(string filePath, string resourceId, byte[] oldSignature, string storedChecksum, string checksum, string signatureFile, long fileSize)
        {

            // An empty signature throws before any file or network work. A null signature throws
            // NullReferenceException here instead.
            if (oldSignature.Length == 0) { throw new Exception("old signature cannot be zero length"); }


            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException();
            }

            FileDetailsRequest fileDetailsRequest = new FileDetailsRequest(new List<string> { resourceId });
            FileDetailsResponse fileDetailsResponse = fileDetailsRequest.execute(this.accessToken, this.tokenSecret, this.userId).result;

            FileDetail storedFileDetail = fileDetailsResponse.file_data[0];

            // JahDiff writes the delta to a file and returns its path. Null or empty means the
            // delta could not be made, and that throws.
            string deltaPath = JahDiff.getDeltaFile(filePath, oldSignature, this.fileAccessor);

            if (string.IsNullOrEmpty(deltaPath))
            {
                throw new Exception("error creating delta for file: " + filePath);
            }

            string deltaMD5 = DataTransfer.FileManager.getMD5FromFile(deltaPath, this.fileAccessor);

            // The delta object key is the delta's MD5 and the MD5 of the delta's own signature
            // file joined by a dot, for example "d1" and "s1" give "d1.s1".
            string deltaSigPath = JahDiff.getFileSignaturePath(deltaPath, this.fileAccessor);
            string deltaSigMD5 = DataTransfer.FileManager.getMD5FromFile(deltaSigPath, this.fileAccessor);


            // Two different hashes: newSigHash is the MD5 of the new file's signature on disk, and
            // oldSigHash is the MD5 of the signature bytes passed in.
            string newSigHash = DataTransfer.FileManager.getMD5FromFile(signatureFile, this.fileAccessor);
            string oldSigHash = DataTransfer.FileManager.getMD5FromByteArray(oldSignature);
            long deltaFileSize = new System.IO.FileInfo(deltaPath).Length;

            UploadCredentialsResponse uCreds = getUploadCredentials(this.accessToken, this.tokenSecret, this.userId, false);
            UploadUtility uploadUtility = new UploadUtility(deltaPath, deltaFileSize, uCreds.upload_bucket, deltaMD5 + "." + deltaSigMD5, _storageClass,
                this.accessToken, this.tokenSecret, this.userId, this.fileAccessor, deltaMD5);

            IAsyncResult iasync = uploadUtility.BeginUpload(null, null);
            // Waits for the delta upload to finish before confirming it, just as UploadFile does.
            iasync.AsyncWaitHandle.WaitOne();

            UploadCompleteRequest uploadCompleteRequest = new UploadCompleteRequest(new List<UploadCompleteRequestItem>() { new UploadCompleteRequestItem(deltaMD5 + "." + deltaSigMD5, uploadUtility.bucketName, deltaFileSize, deltaMD5, uploadUtility.usedMultiParts) });
            if (uploadCompleteRequest.execute(this.accessToken, this.tokenSecret, this.userId).result.upload_results[0].operation_result == OperationResult.fail)
            {
                throw new Exception("Failed to complete upload");
            }


            // Marks the item as a delta. It passes the delta's hashes, the stored checksum and old
            // signature hash of the base version, the full file's size, checksum and new signature
            // hash, and the bucket used for the upload.
            FileStoreVersionRequestItem fileStoreVersionRequestItem = new FileStoreVersionRequestItem("a0", resourceId, true, deltaMD5, deltaSigMD5, storedChecksum, oldSigHash, fileSize, checksum, newSigHash, "", uploadUtility.bucketName);
            FileStoreVersionRequest fileStoreVersionRequest = new FileStoreVersionRequest(new List<FileStoreVersionRequestItem>() { fileStoreVersionRequestItem }, this.dataset);
            FileStoreVersionResponse fileStoreVersionResponse = fileStoreVersionRequest.execute(this.accessToken, this.tokenSecret, this.userId).result;

            return fileStoreVersionResponse.files[0];

        }

        public string deviceId
        {
            get
            {

                return _deviceId;
            }
            set
            {
                _deviceId = value;
            }
        }

        private string _deviceId;

        public string getAuthToken(string appSecret, long partnerId)
        {
            // A null username throws on Trim before any request is sent.
            AuthRequest request = new AuthRequest(this.username.Trim(), appSecret, this.appNameKey, "", this.deviceId, partnerId);
            AuthResponse response = request.execute(this.accessToken, this.tokenSecret, this.userId).result;
            // Replaces accessToken, so every later request on this client uses the new token.
            this.accessToken = response.token;
            return response.token;

        }

        public List<Device> getUserDevices()
        {

            ListAccountDevicesRequest request = new ListAccountDevicesRequest();

            ListAccountDevicesResponse response = request.execute(this.accessToken, this.tokenSecret, this.userId).result;

            return response.devices;

        }

        /// <summary>
        /// Returns true when the request runs without throwing. The response is not inspected, and
        /// any exception turns into false.
        /// </summary>
        public bool UpdateBackupProgress(string backupId, BackupStatus backupState, int percent, long addedFiles = 0, long addedFolders = 0, long changedFiles = 0, long changedFolders = 0)
        {

            try
            {
                SetBackupStateRequest request = new SetBackupStateRequest(backupId, backupState, percent, "", addedFiles, addedFolders, changedFiles, changedFolders);
                request.execute(this.accessToken, this.tokenSecret, this.userId);

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }


        public List<FolderDetail> getFolderList(string parentFolder, bool sort = false)
        {
            ListFolderResourcesRequest request = new ListFolderResourcesRequest(parentFolder) { exclude_files = true, include_detail = true };
            ListFolderResourcesResponse response = request.execute(this.accessToken, this.tokenSecret, this.userId).result;


            // For each i, the loop scans every j and swaps when String.Compare puts the j-th name
            // after the i-th. For example, ["b","a"]: at i=1, j=0, "b" compares after "a", so the
            // two swap to give ["a","b"]. The list in the response is reordered in place.
            if (sort)
            {
                int len = response.folders.Count;
                for (int i = 0; i < len; i++)
                {
                    for (int j = 0; j < len; j++)
                    {
                        if (String.Compare(response.folders[j].folder_name, response.folders[i].folder_name) == 1)
                        {
                            FolderDetail temp = response.folders[j];
                            response.folders[j] = response.folders[i];
                            response.folders[i] = temp;
                        }
                    }
                }

            }

            return response.folders;

        }

        public List<FileDetail> getFileList(string parentResource, ResourceStatus filterResourceStatusFlags = 0)
        {

            ListFolderResourcesRequest request = new ListFolderResourcesRequest(parentResource) { exclude_folders = true, include_detail = true };
            ListFolderResourcesResponse response = request.execute(this.accessToken, this.tokenSecret, this.userId).result;

            if (filterResourceStatusFlags != 0) // if this is set we are filtering sync files (i.e. not downloading symlinks / archived files or link)
            {
                // Walks backward so RemoveAt does not shift unvisited items. A file is dropped
                // when its state shares any bit with the filter: with a filter of A|B, a file
                // whose state is B is removed.
                Int32 len = response.files.Count - 1;
                for (int i = len; i >= 0; i--)
                {
                    if ((response.files[i].state & filterResourceStatusFlags) != 0)
                    {
                        response.files.RemoveAt(i);
                    }
                }
            }

            return response.files;
        }


        public AccountLicenceResponse getAccountLicence()
        {
            return new AccountLicenceRequest().execute(this.accessToken, this.tokenSecret, this.userId).result;
        }


        public AccountDetailsResponse getAccountDetails()
        {
            return new AccountDetailsRequest().execute(this.accessToken, this.tokenSecret, this.userId).result;
        }


        public AccountUsageResponse getAccountUsage()
        {
            return new AccountUsageRequest().execute(this.accessToken, this.tokenSecret, this.userId).result;
        }


        public DeviceLicenceResponse getDeviceLicence()
        {
            return new DeviceLicenceRequest().execute(this.accessToken, this.tokenSecret, this.userId).result;
        }


        public DeviceUsageResponse getDeviceUsage()
        {
            return new DeviceUsageRequest().execute(this.accessToken, this.tokenSecret, this.userId).result;
        }

        public DeviceUpdateResponse setDeviceSettings(string deviceName, DeviceType deviceType, string appVersion)
        {
            // The version is normalized before sending, so "01.02.003" is sent as "1.2.3".
            appVersion = this.safeAppVersion(appVersion);
            DeviceUpdateRequest request = new DeviceUpdateRequest(deviceName, deviceType, appVersion);
            return request.execute(this.accessToken, this.tokenSecret, this.userId).result;
        }

        /// <summary>
        /// Fetches a download link for one resource, then downloads it synchronously with a new
        /// Downloader. Only the first link in the response is used.
        /// </summary>
        public bool downloadResource(string resourceId, string destinationPath, string newChecksum)
        {

            Downloader restDateDownloader = new Downloader();

            FileDownloadRequest fileDownloadRequest = new FileDownloadRequest();
            fileDownloadRequest.resource_ids = new List<string>() { resourceId };
            FileDownloadResponse fileDownloadResponse = fileDownloadRequest.execute(this.accessToken, this.tokenSecret, this.userId).result;

            string downloadUrl = fileDownloadResponse.download_links[0].link;

            return restDateDownloader.downloadFile(downloadUrl, destinationPath, newChecksum);
        }

        /// <summary>
        /// Asks for a delta link based on the local checksum and signature hash. downloadAndPatch
        /// then applies it with the local signature bytes, and checks against newChecksum when
        /// writing newFilePath.
        /// </summary>
        public bool patchFile(string resourceId, string newFilePath, string sigHash, byte[] sig, string checksum, string newChecksum)
        {

            Downloader restDateDownloader = new Downloader();

            List<FileDeltaRequestItem> fileDeltaRequestItems = new List<FileDeltaRequestItem>();
            fileDeltaRequestItems.Add(new FileDeltaRequestItem(resourceId, checksum, sigHash));

            FileDeltaRequest fileDeltaRequest = new FileDeltaRequest(fileDeltaRequestItems);
            FileDeltaResponseItem fileDeltaResponseItem = fileDeltaRequest.execute(this.accessToken, this.tokenSecret, this.userId).result.download_links[0];

            return restDateDownloader.downloadAndPatch(fileDeltaResponseItem.link, checksum, sig, newFilePath, newChecksum);
        }


        public bool downloadResourceAsync(string resourceId, string destinationPath, object userState, bool persistentRetry)
        {

            FileDownloadRequest fileDownloadRequest = new FileDownloadRequest();
            // The link request is always set to retry on web exceptions, whatever is passed in
            // persistentRetry.
            fileDownloadRequest.infiniteRetryOnWebException = true;
            fileDownloadRequest.resource_ids = new List<string>();
            fileDownloadRequest.resource_ids.Add(resourceId);
            FileDownloadResponse fileDownloadResponse = fileDownloadRequest.execute(this.accessToken, this.tokenSecret, this.userId).result;

            string downloadUrl = fileDownloadResponse.download_links[0].link;


            // Starts the download on the shared downloader and returns its result. Progress and
            // completion arrive later through progressChanged and downloadComplete.
            return asyncDownloader.downloadFileAsync(downloadUrl, destinationPath, userState);

        }

        public FileRemoveResponse removeFiles(List<string> resourceIds)
        {

            // The second argument is true only for a sync client. All ids go into one request.
            FileRemoveRequest request = new FileRemoveRequest(this.dataset, this.dataset == DataSet.sync, new List<FileRemoveRequestItem>());

            foreach (string resourceId in resourceIds)
            {
                request.files.Add(new FileRemoveRequestItem(resourceId));
            }

            return request.execute(this.accessToken, this.tokenSecret, this.userId).result;
        }

        public FolderRemoveResponse removeFolders(List<string> resourceIds)
        {

            FolderRemoveRequest request = new FolderRemoveRequest(this.dataset, this.dataset == DataSet.sync, new List<FolderRemoveRequestItem>());

            foreach (string resourceId in resourceIds)
            {
                request.folders.Add(new FolderRemoveRequestItem(resourceId));
            }

            return request.execute(this.accessToken, this.tokenSecret, this.userId).result;
        }

        public FolderRenameResponse renameFolders(List<FolderRenameRequestItem> folders)
        {
            FolderRenameRequest request = new FolderRenameRequest(folders,this.dataset);
            return request.execute(this.accessToken, this.tokenSecret, this.userId).result;
        }

        public FolderRenameResponseItem renameFolder(string resourceId, string newName)
        {
            // Sends a one-item batch and returns only its first result item.
            return this.renameFolders(new List<FolderRenameRequestItem>() { new FolderRenameRequestItem(resourceId, newName) }).folders[0];
        }

        public FileRenameResponse renameFiles(List<FileRenameRequestItem> folders)
        {
            FileRenameRequest request = new FileRenameRequest(folders, this.dataset);
            return request.execute(this.accessToken, this.tokenSecret, this.userId).result;
        }

        public FileRenameResponseItem renameFile(string resourceId, string newName)
        {
            return this.renameFiles(new List<FileRenameRequestItem>() { new FileRenameRequestItem(resourceId, newName) }).files[0];
        }

        public FolderDetailsResponse getFolderDetails(List<string> resourceIds)
        {
            FolderDetailsRequest request = new FolderDetailsRequest(resourceIds);
            return request.execute(this.accessToken, this.tokenSecret, this.userId).result;
        }


        public FolderDetail getFolderDetail(string resourceId)
        {
            return this.getFolderDetails(new List<string>() { resourceId }).folder_data[0];
        }

        public FileDetailsResponse getFileDetails(List<string> resourceIds)
        {
            FileDetailsRequest request = new FileDetailsRequest(resourceIds);
            return request.execute(this.accessToken, this.tokenSecret, this.userId).result;
        }

        public FileDetail getFileDetail(string resourceId)
        {
            return this.getFileDetails(new List<string>() { resourceId }).file_data[0];
        }

        public DevicePollResponse sendDevicePoll()
        {
            return new DevicePollRequest("1.4.1.6").execute(this.accessToken, this.tokenSecret, this.userId).result;
        }

        /// <summary>
        /// Parses each dot-separated part as an integer and writes it back without leading zeros,
        /// so "02.10.005" becomes "2.10.5". If any part is not an integer, for example "1.2b", the
        /// exception is swallowed and the original string comes back unchanged. A null input also
        /// comes back as null.
        /// </summary>
        protected string safeAppVersion(string appVersion)
        {

            try
            {
                // remove zero padding
                string[] APP_VERSION_PARTS = appVersion.Split('.');

                for (int i = 0; i < APP_VERSION_PARTS.Length; i++)
                {
                    APP_VERSION_PARTS[i] = int.Parse(APP_VERSION_PARTS[i]).ToString();
                }

                appVersion = String.Join(".", APP_VERSION_PARTS);
            }
            catch (Exception)
            {
                // do nothing
            }


            return appVersion;
        }

        /// <summary>
        /// Builds a full listing of the sync tree as change items: root files, then every folder
        /// found by getFoldersRecursive, each followed by its files when the folder is active. This
        /// costs one request per active folder plus the recursive folder requests.
        /// </summary>
        public ChangeLog getSyncFolderChangeLogSnapshot()
        {

            ChangeLog events = new ChangeLog();


            List<FileDetail> fileList = this.getFileList(this.rootResourceId);

            foreach (FileDetail f in fileList)
            {
                events.Add(f.convertToChangeLogItem());
            }

            List<FolderDetail> folderList = getFoldersRecursive(this.rootResourceId, false);

            foreach (FolderDetail f in folderList)
            {
                events.Add(f.convertToChangeLogItem());

                // Files inside an inactive folder are left out, though the folder itself is
                // included.
                if (f.state == ResourceStatus.active)
                {
                    List<FileDetail> innerFiles = this.getFileList(f.resource_id);

                    foreach (FileDetail fd in innerFiles)
                    {
                        events.Add(fd.convertToChangeLogItem());
                    }
                }
            }

            // Files are cleaned with the file-name rules. Every other resource type is cleaned
            // with the path rules, which produces the same names as getSyncChangeLog.
            foreach (ChangeLogItem e in events)
            {
                if (e.resource_type == ResourceType.file) { e.resource_name = MellaTix.Utilities.StringUtil.cleanIllegalFileChars(e.resource_name); } else { e.resource_name = MellaTix.Utilities.StringUtil.cleanIllegalPathChars(e.resource_name, true); }
            }

            return events;
        }

        public ChangeLog getSyncChangeLog(double fromLastModified)
        {

            // Asks for changes after fromLastModified and passes 250 to the request.
            SyncChangesRequest request = new SyncChangesRequest(fromLastModified, 250);
            ChangeLog events = request.execute(this.accessToken, this.tokenSecret, this.userId).result.events;

            // When 250 or more events come back, the incremental list is discarded and a full
            // snapshot is built instead. This can cost many more requests.
            if (events.Count >= 250) { return this.getSyncFolderChangeLogSnapshot(); }

            // Walks backward so RemoveAt is safe. It drops events older than fromLastModified and
            // cleans the names of the ones it keeps.
            for (int i = events.Count - 1; i >= 0; i--)
            {
                if (events[i].microtime < fromLastModified)
                {
                    events.RemoveAt(i);
                }
                else
                {
                    if (events[i].resource_type == ResourceType.file) { events[i].resource_name = MellaTix.Utilities.StringUtil.cleanIllegalFileChars(events[i].resource_name); } else { events[i].resource_name = MellaTix.Utilities.StringUtil.cleanIllegalPathChars(events[i].resource_name, true); }
                }
            }

            return events;
        }

        /// <summary>
        /// Depth-first: each level's folders are added before the descendants of any of them, and
        /// only active folders are descended into. For a root holding A (active, containing C) and
        /// B, the result is A, B, C.
        /// </summary>
        public List<FolderDetail> getFoldersRecursive(string startFolderId, bool recurceIntoInactive)
        {
            List<FolderDetail> folders = new List<FolderDetail>();

            List<FolderDetail> folderList = this.getFolderList(startFolderId);
            folders.AddRange(folderList);

            foreach (FolderDetail folder in folderList)
            {
                if (folder.state == ResourceStatus.active)
                {
                    folders.AddRange(getFoldersRecursive(folder.resource_id, recurceIntoInactive));
                }
            }

            return folders;
        }

        /// <summary>
        /// Unlike sendDeviceDebug, failures here propagate to the caller.
        /// </summary>
        public void sendRiskFiles(string files)
        {
            GhostFilesRequest request = new GhostFilesRequest(files);
            request.execute(this.accessToken, this.tokenSecret, this.userId);
        }

        /// <summary>
        /// Any failure is swallowed, so the caller never learns whether the debug data was sent.
        /// </summary>
        public void sendDeviceDebug(List<DeviceDebugListItem> debugInfo)
        {
            try
            {
                DeviceDebugRequest request = new DeviceDebugRequest() { keys = debugInfo };
                request.execute(this.accessToken, this.tokenSecret, this.userId);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Cancels through the shared downloader, and any exception from the cancel is swallowed.
        /// </summary>
        public void tryCancelAsyncDownload()
        {

            try
            {
                this.asyncDownloader.cancelDownloads();
            }
            catch (Exception)
            {

            }

        }

        public void tryCancelAsyncUpload()
        {
        }


        void asyncDownloader_progressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // The null check covers the case where nothing has subscribed, so nothing is raised
            // then.
            if (progressChanged != null)
                progressChanged(this, e);
        }

        void asyncDownloader_downloadComplete(object sender, AsyncCompletedEventArgs e)
        {
            // Forwards completion with this Client as the sender, keeping the original event
            // arguments.
            if (downloadComplete != null)
                downloadComplete(this, e);
        }

    }
}
