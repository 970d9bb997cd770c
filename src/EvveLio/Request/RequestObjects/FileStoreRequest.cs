using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Creates file records for uploaded data; each item carries its own ikey so results can be
    /// matched back.
    /// </summary>
    [ComVisible(false)]
    public class FileStoreRequest : RequestParams<FileStoreResponse>
    {
        internal override string endPoint { get { return "file/store"; } }
        public List<FileStoreItem> files { get; set; }
        public DataSet dataset { get; set; }

        public FileStoreRequest(List<FileStoreItem> files, DataSet dataset)
        {
            this.files = files;
            this.dataset = dataset;
        }
    }

    [ComVisible(false)]
    public class FileStoreItem
    {
        /// <summary>
        /// Set by the caller and echoed back in FileStoreResponseItem.ikey; keep it unique within
        /// one request so each result maps to exactly one item.
        /// </summary>
        public string ikey { get; set; }
        public string filename { get; set; }
        public string parent_resource { get; set; }
        public long size { get; set; }
        public string checksum { get; set; }
        public string sighash { get; set; }
        public string backup_id { get; set; }
        public string file_path { get; set; }

        /// <summary>
        /// The parentId argument is sent as parent_resource. Several neighbouring parameters are
        /// strings, so swapped arguments still compile; keep the declared order.
        /// </summary>
        public FileStoreItem(string ikey, string filename, string parentId, long size, string checksum, string sighash, string backupId, string filePath)
        {
            this.ikey = ikey;
            this.filename = filename;
            this.parent_resource = parentId;
            this.size = size;
            this.checksum = checksum;
            this.sighash = sighash;
            this.backup_id = backupId;
            this.file_path = filePath;
        }
    }

    [ComVisible(false)]
    public class FileStoreResponse
    {
        public List<FileStoreResponseItem> files { get; set; }
    }

    /// <summary>
    /// Matched back to its FileStoreItem through ikey, not through resource_id.
    /// </summary>
    [ComVisible(false)]
    public class FileStoreResponseItem
    {
        public string ikey { get; set; }
        public string resource_id { get; set; }
        public OperationResult operation_result { get; set; }
        public Error error { get; set; }
    }
}
