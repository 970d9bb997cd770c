/*
 * Declares request and response pairs for the upload/credentials, grid/datetime, file/remove and
 * file/delta endpoints. Each request derives from RequestParams typed with its response class and
 * supplies its path through the endPoint override. The response and item classes are plain
 * property holders with no logic of their own; the one exception is the completeness check on
 * upload credentials.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using EvveLio.Utilities;

namespace EvveLio.Request.RequestObjects
{
    [ComVisibleAttribute(false)]
    public class UploadCredentialsRequest : RequestParams<UploadCredentialsResponse>
    {
        readonly string endPointValue = "upload/credentials";
        internal override string endPoint { get { return endPointValue; } }
    }

    [ComVisibleAttribute(false)]
    public class UploadCredentialsResponse
    {
        public string upload_bucket { get; set; }
        public string key_id { get; set; }
        public string secret_key { get; set; }
        public string token { get; set; }
        public DateTime expiry { get; set; }

        /// <summary>
        /// Returns true only when bucket, key id, secret key and token are all non-null and
        /// non-empty. Expiry is not checked, so a complete but expired set still passes.
        /// </summary>
        public bool hasData()
        {
            return (!String.IsNullOrEmpty(upload_bucket) &&
                    !String.IsNullOrEmpty(key_id) &&
                    !String.IsNullOrEmpty(secret_key) &&
                    !String.IsNullOrEmpty(token));
        }
    }

    [ComVisibleAttribute(false)]
    public class GridDateTimeRequest : RequestParams<GridDateTimeResponse>
    {
        public string usetime { get; set; }
        readonly string endPointValue = "grid/datetime";
        internal override string endPoint { get { return endPointValue; } }
    }

    [ComVisibleAttribute(false)]
    public class GridDateTimeResponse
    {
        public double mtime { get; set; }
        public long time { get; set; }
        public string sql_date { get; set; }
        public DateTime datetime { get; set; }
    }


    [ComVisibleAttribute(false)]
    public class FileRemoveRequest : RequestParams<FileRemoveResponse>
    {
        readonly string endPointValue = "file/remove";
        internal override string endPoint { get { return endPointValue; } }

        public DataSet dataset { get; set; }
        public bool register_sync { get; set; }
        public List<FileRemoveRequestItem> files { get; set; }

        /// <summary>
        /// The parameters arrive as dataset, registerSync, files, and the list is kept by reference
        /// rather than copied.
        /// </summary>
        public FileRemoveRequest(DataSet dataset, bool registerSync, List<FileRemoveRequestItem> files)
        {
            this.files = files;
            this.dataset = dataset;
            this.register_sync = registerSync;
        }
    }

    [ComVisibleAttribute(false)]
    public class FileRemoveRequestItem
    {
        public string resource_id { get; set; }

        public FileRemoveRequestItem(string resourceId)
        {
            resource_id = resourceId;
        }
    }

    [ComVisibleAttribute(false)]
    public class FileRemoveResponse
    {
        public List<FileRemoveResponseItem> files { get; set; }
        public bool sync_event_registered { get; set; }

    }

    /// <summary>
    /// Each removed file gets its own result, error and server time, so one response can carry
    /// different outcomes for different resources.
    /// </summary>
    [ComVisibleAttribute(false)]
    public class FileRemoveResponseItem
    {
        public string resource_id { get; set; }
        public OperationResult operation_result { get; set; }
        public Error error { get; set; }
        public long servertime { get; set; }
    }


    /// <summary>
    /// Unlike the other classes here, this one is internal and has no ComVisible attribute. Only
    /// this assembly can build delta requests, while its item and response types stay public.
    /// </summary>
    internal class FileDeltaRequest : RequestParams<FileDeltaResponse>
    {
        readonly string endPointValue = "file/delta";
        internal override string endPoint { get { return endPointValue; } }
        public List<FileDeltaRequestItem> resources { get; set; }

        /// <summary>
        /// The argument becomes the resources property unchanged, including when it is null.
        /// </summary>
        public FileDeltaRequest(List<FileDeltaRequestItem> deltaRequests)
        {
            resources = deltaRequests;
        }
    }

    [ComVisibleAttribute(false)]
    public class FileDeltaRequestItem
    {
        public string resource_id { get; set; }
        public string checksum { get; set; }

        public string sighash { get; set; }

        /// <summary>
        /// The values are stored under their snake-case property names without validation, so null
        /// or empty strings are kept as given.
        /// </summary>
        public FileDeltaRequestItem(string resourceId, string checksum, string sighash)
        {
            this.checksum = checksum;
            this.resource_id = resourceId;
            this.sighash = sighash;
        }
    }

    [ComVisibleAttribute(false)]
    public class FileDeltaResponse
    { 
        public List<FileDeltaResponseItem> download_links { get; set; }
    }

    /// <summary>
    /// Link, expiry, checksum, size and error are all per item, so each resource's download result
    /// stands on its own within download_links.
    /// </summary>
    [ComVisibleAttribute(false)]
    public class FileDeltaResponseItem
    {
        public string resource_id { get; set; }
        public string link { get; set; } // download link
        public DateTime expiry { get; set; } // expiry date for download link
        public string checksum { get; set; }
        public long size { get; set; }
        public Error error { get; set; }                      // error occurred
    }
}
