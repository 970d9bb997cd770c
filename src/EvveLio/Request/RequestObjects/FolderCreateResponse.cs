/*
 * Result of folder/create, one item per folder handled. A path's separators are normalized to the
 * local system as it is set.
 */
using System;
using System.Collections.Generic;
using EvveLio.Request;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class FolderCreateResponse
    {
        public List<FolderCreateResponseItem> paths { get; set; }
    }

    [ComVisible(false)]
    public class FolderCreateResponseItem
    {
        /// <summary>
        /// Backing store for path, holding the value after slash replacement.
        /// </summary>
        private string _path;
        public string path 
        {
            get { return this._path; }
            // Forward slashes from the server are turned into the system's separator. A null value
            // throws here.
            set { this._path = value.Replace('/', System.IO.Path.DirectorySeparatorChar); }
        }
        public OperationResult operation_result { get; set; }
        public string resource_id { get; set; }
        public string parent_resource { get; set; }
        public Error error { get; set; }
        public string folder_name { get; set; }
        public bool sync_event_registered { get; set; }
    }
}
