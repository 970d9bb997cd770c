using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Adds a new version to existing files, either as whole data or as a delta against the
    /// stored version (existing checksum and sighash).
    /// </summary>
    [ComVisible(false)]
    public class FileStoreVersionRequest : RequestParams<FileStoreVersionResponse>
    {
        internal override string endPoint { get { return "file/version"; } }
        public List<FileStoreVersionRequestItem> files { get; set; }
        public DataSet dataset { get; set; }

        public FileStoreVersionRequest(List<FileStoreVersionRequestItem> files, DataSet dataset)
        {
            this.files = files;
            this.dataset = dataset;
        }
    }

    [ComVisible(false)]
    public class FileStoreVersionRequestItem
    {
        public string ikey { get; set; }
        public string resource_id { get; set; }
        /// <summary>
        /// When true, the data is a delta: the delta_ fields describe it and the existing_ fields
        /// name the stored version it applies to.
        /// </summary>
        public bool is_delta { get; set; }
        public string delta_checksum { get; set; }
        public string delta_sighash { get; set; }
        public string existing_checksum { get; set; }
        public string existing_sighash { get; set; }
        public long size { get; set; }
        public string checksum { get; set; }
        public string sighash { get; set; }
        public string backup_id { get; set; }
        public string bucket { get; set; }

        /// <summary>
        /// backupId and bucket default to empty strings, not null, when omitted. Seven string
        /// parameters sit side by side, so a swapped argument compiles silently; keep the declared
        /// order.
        /// </summary>
        public FileStoreVersionRequestItem(string ikey, string resourceId, bool isDelta, string deltaChecksum, string deltaSighash, string existingChecksum, string existingSighash, long size, string checksum, string sighash, string backupId = "", string bucket = "")
        {
            this.ikey = ikey;
            this.resource_id = resourceId;
            this.is_delta = isDelta;
            this.delta_checksum = deltaChecksum;
            this.delta_sighash = deltaSighash;
            this.existing_checksum = existingChecksum;
            this.existing_sighash = existingSighash;
            this.size = size;
            this.checksum = checksum;
            this.sighash = sighash;
            this.backup_id = backupId;
            this.bucket = bucket;
        }
    }

    [ComVisible(false)]
    public class FileStoreVersionResponse
    {
        public List<FileStoreVersionResponseItem> files { get; set; }
    }

    [ComVisible(false)]
    public class FileStoreVersionResponseItem
    {
        /// <summary>
        /// Matched back to its request item through ikey.
        /// </summary>
        public string ikey { get; set; }
        public string resource_id { get; set; }
        public OperationResult operation_result { get; set; }
        public Error error { get; set; }
    }
}
