/*
 * One entry describing a finished upload: data key, bucket, file size, checksum, a multipart flag
 * and an upload key.
 */
namespace EvveLio.Request.RequestObjects
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class UploadCompleteGoogleRequestItem
    {
        public string datakey { get; set; }

        public string bucket { get; set; }

        public long filesize { get; set; }

        public string checksum { get; set; }

        public bool multipart { get; set; }

        public string upload_key { get; set; }

        /// <summary>
        /// Parameters map one-to-one onto the properties; fileSize goes to filesize and uploadKey
        /// to upload_key.
        /// </summary>
        public UploadCompleteGoogleRequestItem(string datakey, string bucket,
            long fileSize, string checksum, bool multipart, string uploadKey)
        {
            this.datakey = datakey;
            this.bucket = bucket;
            this.filesize = fileSize;
            this.checksum = checksum;
            this.multipart = multipart;
            this.upload_key = uploadKey;
        }
    }
}
