using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Amazon.S3;
using EvveLio.DataTransfer;
using EvveLio.Request.RequestObjects;
using EvveLio.Request.RequestObjects.Account;
using RalraRex.ResourceLimits;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalraRex.Tests
{
    /// <summary>
    /// ALTANIXClient against the running stand-ins (stubs/standins.sh start), each test on an
    /// account of its own.
    /// </summary>
    public class ApiClientTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder, deleted
        /// again in Dispose.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "apitest-" + Guid.NewGuid().ToString("N"));
        readonly ALTANIXClient client;

        public ApiClientTests()
        {
            Directory.CreateDirectory(dir);
            Settings.SetValue(Settings.SettingKey.ApiToken, Guid.NewGuid().ToString("N"));
            client = new ALTANIXClient();
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        string write(string name, byte[] data)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        FileStoreResponseItem upload(string path, string parentId)
        {
            var accessor = new VSS.StandardFile();
            // An upload needs two MD5s: one of the file itself and one of its signature file.
            string sigHash = FileManager.getMD5FromFile(JahDiff.getFileSignaturePath(path, accessor), accessor);
            return client.uploadFile(path, parentId, sigHash, FileManager.getMD5FromFile(path, accessor), new FileInfo(path).Length);
        }

        string createFolder(string knownPath, string name)
        {
            var created = client.createFolders(new List<FolderCreateRequestItem> { new FolderCreateRequestItem(knownPath, new List<SubFolder> { new SubFolder(name) }) });
            // The last path returned is the folder just created. Its path is the known path, a
            // separator, then the name.
            var item = created.paths.Last();
            Assert.Equal(knownPath + Path.DirectorySeparatorChar + name, item.path);
            return item.resource_id;
        }

        [Fact]
        public void RemoteTreeIsCreatedListedRenamedAndRemoved()
        {
            string docs = createFolder(dir, "docs");
            // Creating a folder that already exists gives back the same id.
            Assert.Equal(docs, createFolder(dir, "docs"));

            var stored = upload(write("a.txt", new byte[] { 1, 2, 3 }), docs);
            Assert.Equal(200, stored.error.code);
            // The same name in the same folder becomes a new version of the same resource: 4
            // bytes, version 2.
            var again = upload(write("a.txt", new byte[] { 4, 5, 6, 7 }), docs);
            Assert.Equal(stored.resource_id, again.resource_id);
            Assert.Equal(4, client.getFileDetail(stored.resource_id).size);
            Assert.Equal(2, client.getFileDetail(stored.resource_id).version);

            Assert.Equal("a.txt", client.getFileList(docs).Single().filename);
            Assert.Contains(client.getFoldersRecursive(client.rootResourceId, false), f => f.resource_id == docs);

            client.renameFile(stored.resource_id, "b.txt");
            client.renameFolder(docs, "papers");
            Assert.Equal("b.txt", client.getFileDetail(stored.resource_id).filename);
            Assert.Equal("papers", client.getFolderDetail(docs).folder_name);

            Assert.Equal(OperationResult.success, client.removeFiles(new List<string> { stored.resource_id }).files[0].operation_result);
            Assert.Equal(ResourceStatus.deleted, client.getFileDetail(stored.resource_id).state);
            Assert.Empty(client.getFileList(docs, ResourceStatus.deleted));
            client.removeFolders(new List<string> { docs });
            Assert.Equal(ResourceStatus.deleted, client.getFolderDetail(docs).state);
        }

        [Fact]
        public void UploadedFilesDownloadTheSame()
        {
            var random = new Random(7);
            // The sizes are 1000 bytes and 8 * 1024 * 1024 + 123 = 8,388,731 bytes. Seed 7 keeps
            // the data the same on every run.
            foreach (int size in new[] { 1000, 8 * 1024 * 1024 + 123 })
            {
                byte[] data = new byte[size];
                random.NextBytes(data);
                var stored = upload(write("f" + size, data), client.rootResourceId);
                string back = Path.Combine(dir, "back" + size);
                // True only when the downloaded data matches the MD5 passed in.
                Assert.True(client.downloadResource(stored.resource_id, back, FileManager.getMD5FromByteArray(data)));
                Assert.Equal(data, File.ReadAllBytes(back));
            }
        }

        [Fact]
        public void UploadsUseTheClientsStorageClass()
        {
            var accessor = new VSS.StandardFile();
            string path = write("s.bin", Guid.NewGuid().ToByteArray());
            // The stored object is found by this key: the file's MD5, a dot, then the MD5 of its
            // signature file.
            string key = FileManager.getMD5FromFile(path, accessor) + "." + FileManager.getMD5FromFile(JahDiff.getFileSignaturePath(path, accessor), accessor);
            upload(path, client.rootResourceId);
            // The uploader is built only to reach its S3 client. 16 is the file's length, since a
            // Guid gives 16 bytes.
            var s3 = client.getMultiPartUploader(path, 16, key, "")._currentClient;
            var stored = s3.ListObjectsV2(new Amazon.S3.Model.ListObjectsV2Request { BucketName = client.getUploadCredentials(false).upload_bucket, Prefix = key }).S3Objects.Single();
            Assert.Equal(S3StorageClass.Standard, stored.StorageClass);
        }

        [Fact]
        public void UploaderGivenAClientStoresTheFileAndCallsBack()
        {
            var accessor = new VSS.StandardFile();
            string path = write("c.bin", Guid.NewGuid().ToByteArray());
            string sum = FileManager.getMD5FromFile(path, accessor);
            string bucket = client.getUploadCredentials(false).upload_bucket;
            var s3 = client.getMultiPartUploader(path, 16, sum, sum)._currentClient;
            var called = new ManualResetEvent(false);
            new UploadUtility(path, 16, bucket, sum, S3StorageClass.Standard, client.accessToken, client.tokenSecret, client.userId, accessor, sum, 5, s3).BeginUpload(r => called.Set(), null);
            // Waits at most 30 s for the callback.
            Assert.True(called.WaitOne(30000));
            Assert.Equal(16, s3.GetObjectMetadata(bucket, sum).ContentLength);
        }

        [Fact]
        public void SnapshotOfAFreshClientListsTheRootFiles()
        {
            var stored = upload(write("r.bin", Guid.NewGuid().ToByteArray()), client.rootResourceId);
            // A separate client, not the one that uploaded, must still see the file.
            Assert.Contains(new ALTANIXClient().getSyncFolderChangeLogSnapshot(), e => e.resource_id == stored.resource_id);
        }

        [Fact]
        public void ExtensionExclusionsLoseTheirDotsAfterSpaces()
        {
            // Each extension loses its leading dot, and the space after the comma goes too.
            Assert.Equal("exe,tmp", new AccountDefaultExtensionExclusionsResponse { exclude = ".exe, .tmp" }.ToString());
        }

        [Fact]
        public void DeltaVersionPatchesTheOldCopy()
        {
            var accessor = new VSS.StandardFile();
            // 20000 bytes repeating 0 to 250.
            byte[] oldData = Enumerable.Range(0, 20000).Select(i => (byte)(i % 251)).ToArray();
            string path = write("doc.bin", oldData);
            string oldSum = FileManager.getMD5FromFile(path, accessor);
            var stored = upload(path, client.rootResourceId);
            // Taken before the file is overwritten at the next step; read afterwards, it would be
            // the new data's signature.
            byte[] oldSig = JahDiff.getFileSignature(path, accessor);

            // The new data is the old data plus three bytes: 20003 bytes in all.
            byte[] newData = oldData.Concat(new byte[] { 9, 9, 9 }).ToArray();
            File.WriteAllBytes(path, newData);
            string newSum = FileManager.getMD5FromFile(path, accessor);
            var version = client.uploadDelta(path, stored.resource_id, oldSig, oldSum, newSum, JahDiff.getFileSignaturePath(path, accessor), newData.Length);
            Assert.Equal(OperationResult.success, version.operation_result);

            string copy = write("copy.bin", oldData);
            // The stored delta applied to a copy of the old data must give exactly the new data.
            Assert.True(client.patchFile(stored.resource_id, copy, FileManager.getMD5FromByteArray(oldSig), oldSig, oldSum, newSum));
            Assert.Equal(newData, File.ReadAllBytes(copy));
        }

        [Fact]
        public void SyncChangeLogListsChangesSinceAGivenTime()
        {
            var sync = new ALTANIXClient(dir, DataSet.sync, false);
            // The newest time already in the log. DefaultIfEmpty gives 0 for an empty log, where
            // Max alone would throw.
            double start = sync.getSyncChangeLog(0).Select(e => e.microtime).DefaultIfEmpty(0).Max();
            var created = sync.createFolders(new List<FolderCreateRequestItem> { new FolderCreateRequestItem("", new List<SubFolder> { new SubFolder("shared") }) });

            var log = sync.getSyncChangeLog(start);
            var item = Assert.Single(log);
            Assert.Equal(created.paths[0].resource_id, item.resource_id);
            Assert.Equal(ResourceType.folder, item.resource_type);
            // One microsecond past the entry's own time, nothing is left.
            Assert.Empty(sync.getSyncChangeLog(item.microtime + 0.000001));
        }

        [Fact]
        public void SettingsImportWritesTheTrialAndLetsItBackUp()
        {
            // Five bytes in one file, so the usage import below reports 5 used and a count of 1.
            upload(write("u.txt", new byte[] { 1, 2, 3, 4, 5 }), client.rootResourceId);
            Settings.ImportThread(Settings.ImportFlags.DEVICE_LICENCE | Settings.ImportFlags.DEVICE_USAGE | Settings.ImportFlags.ACCOUNT_LICENCE | Settings.ImportFlags.ACCOUNT_DETAILS | Settings.ImportFlags.EXTERNAL_DRIVES);

            Assert.Equal("trial", Settings.GetSetting(Settings.SettingKey.SubscriptionType).value);
            Assert.Equal("0", Settings.GetSetting(Settings.SettingKey.LicenceID).value);
            Assert.Equal("13", Settings.GetSetting(Settings.SettingKey.TrialDaysLeft).value);
            Assert.Equal("5120", Settings.GetSetting(Settings.SettingKey.ResourceLimit).value);
            Assert.Equal("5", Settings.GetSetting(Settings.SettingKey.BackupSpaceUsed).value);
            Assert.Equal("1", Settings.GetSetting(Settings.SettingKey.BackupFileCount).value);
            Assert.True(Settings.isTrial);
            Assert.True(ResourceLimits.ResourceLimits.backupLicenseCheck());
        }

        [Fact]
        public void SettingWrittenIsReadBackAndCached()
        {
            Settings.SetValue(Settings.SettingKey.DeviceName, "desk-" + dir.Length);
            Assert.Equal("desk-" + dir.Length, Settings.GetSetting(Settings.SettingKey.DeviceName).value);
            Assert.Equal("desk-" + dir.Length, Settings.cachedSettings.DeviceName);
            Settings.SetValue(Settings.SettingKey.ResourceLimit, "3");
            // The limit is held in units of 2^20 bytes: "3" gives 3 << 20 = 3,145,728 bytes, and
            // so "5120" above is 5 GiB.
            Assert.Equal(3L << 20, Settings.cachedSettings.ResourceLimitAsBytes);
        }

        [Fact]
        public void LicenceRules()
        {
            // The status is read again on every call, so each assertion sees the settings just
            // written.
            Func<LicenseState> state = () => ResourceLimits.ResourceLimits.userLicenseStatus().backupLicenseState;
            // LicenceID "0" marks a trial. With days left and this being the primary computer, the
            // state is OK.
            Settings.SetValue(Settings.SettingKey.LicenceID, "0");
            Settings.SetValue(Settings.SettingKey.PrimaryComputer, "True");
            Settings.SetValue(Settings.SettingKey.TrialDaysLeft, "3");
            Assert.Equal(LicenseState.OK, state());
            Settings.SetValue(Settings.SettingKey.TrialDaysLeft, "0");
            Assert.Equal(LicenseState.TRIAL_EXPIRED, state());
            Assert.False(ResourceLimits.ResourceLimits.backupLicenseCheck());

            Settings.SetValue(Settings.SettingKey.TrialDaysLeft, "3");
            // Trial days remain, yet a computer that is not primary is over the limit.
            Settings.SetValue(Settings.SettingKey.PrimaryComputer, "False");
            Assert.Equal(LicenseState.OVER_COMPUTER_LIMIT, state());

            // With a licence id, the expiry date decides the state.
            Settings.SetValue(Settings.SettingKey.LicenceID, "12");
            Settings.SetValue(Settings.SettingKey.LicenceExpiryDate, DateTime.Now.AddDays(-1).ToString());
            Assert.Equal(LicenseState.LICENSE_EXPIRED, state());
            Settings.SetValue(Settings.SettingKey.LicenceExpiryDate, DateTime.Now.AddDays(30).ToString());
            Assert.Equal(LicenseState.OK, state());
            // Put back to a trial, because Settings outlives this test.
            Settings.SetValue(Settings.SettingKey.LicenceID, "0");
        }

        [Fact]
        public void UnknownResourcesAreRefused()
        {
            var removed = client.removeFiles(new List<string> { "no-such-file" }).files[0];
            Assert.Equal(OperationResult.fail, removed.operation_result);
            Assert.Equal(404, removed.error.code);
            // Unknown ids give null, not an empty list.
            Assert.Null(client.getFileDetails(new List<string> { "no-such-file" }));
        }
    }
}
