/*
 * Request body for file/download naming the resources to fetch.
 */
using System.Collections.Generic;
using MellaTix.Utilities;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class FileDownloadRequest : RequestParams<FileDownloadResponse>
    {
        internal override string endPoint { get { return "file/download"; } }
        /// <summary>
        /// No constructor sets this, so it is sent as JSON null unless assigned.
        /// </summary>
        public List<string> resource_ids { get; set; }
    }
}
