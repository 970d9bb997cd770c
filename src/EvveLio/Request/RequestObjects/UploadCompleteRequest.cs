using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Tells the server that the data of each key is now in the upload bucket.
    /// </summary>
    [ComVisible(false)]
    public class UploadCompleteRequest : RequestParams<UploadCompleteResponse>
    {
        internal override string endPoint { get { return "upload/complete"; } }
        public List<UploadCompleteRequestItem> uploads { get; set; }

        public UploadCompleteRequest(List<UploadCompleteRequestItem> uploads)
        {
            this.uploads = uploads;
        }
    }

    [ComVisible(false)]
    public class UploadCompleteRequestItem
    {
        public string datakey { get; set; }
        public string bucket { get; set; }
        public long filesize { get; set; }
        public string checksum { get; set; }
        public bool multipart { get; set; }

        /// <summary>
        /// Values are stored under their wire names; datakey is also the key each result is matched
        /// back by.
        /// </summary>
        public UploadCompleteRequestItem(string datakey, string bucket, long fileSize, string checksum, bool multipart)
        {
            this.datakey = datakey;
            this.bucket = bucket;
            this.filesize = fileSize;
            this.checksum = checksum;
            this.multipart = multipart;
        }
    }

    [ComVisible(false)]
    public class UploadCompleteResponse
    {
        public List<UploadCompleteResponseItem> upload_results { get; set; }
    }

    /// <summary>
    /// Results are keyed by datakey, because an upload item has neither an ikey nor a resource_id.
    /// </summary>
    [ComVisible(false)]
    public class UploadCompleteResponseItem
    {
        public string datakey { get; set; }
        public OperationResult operation_result { get; set; }
        public Error error { get; set; }
    }
}
