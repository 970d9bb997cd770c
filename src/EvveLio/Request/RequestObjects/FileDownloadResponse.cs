/*
 * Result of file/download: one entry per resource with a link, its expiry, a checksum and a size.
 */
using System;
using System.Collections.Generic;

using MellaTix.Utilities;
using EvveLio.Request.RequestObjects;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class FileDownloadResponse
    {
        public List<FileDownloadResponseItem> download_links { get; set; }
    }

    [ComVisible(false)]
    public class FileDownloadResponseItem
    {
        public string resource_id { get; set; }
        public string link { get; set; }
        public DateTime link_expiry { get; set; }
        public string checksum { get; set; }
        public long size { get; set; }
        /// <summary>
        /// Each entry carries its own error, so one failed resource need not fail the whole
        /// response.
        /// </summary>
        public Error error { get; set;  }
    }
}
