/*
 * Defines the request and response shapes for the file/versions endpoint. The request carries a
 * list of resource ids, and the response groups version entries by resource. Each entry holds a
 * number, checksum, signature hash, creation time, file name and size.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisibleAttribute(false)]
    public class FileVersionsRequest : RequestParams<FileVersionsResponse>
    {
        /// <summary>
        /// The path sits in a readonly field and is exposed through the endPoint override that
        /// RequestParams requires.
        /// </summary>
        readonly string endPointValue = "file/versions";
        internal override string endPoint { get { return endPointValue; } }
 
        //input
        public List<string> resource_ids { get; set; }

        /// <summary>
        /// The list is stored by reference, not copied, so later changes made by the caller show up
        /// in the request.
        /// </summary>
        public FileVersionsRequest( List<string> resource_ids)
        {
            this.resource_ids = resource_ids;
        }
    }

    [ComVisibleAttribute(false)]
    public class FileVersionsResponse
    {
        //output
        public List<ResourceVersions> resources { get; set; }
    }

    [ComVisibleAttribute(false)]
    public class ResourceVersions
    {
        public string resource_id { get; set; }
        public List<ResourceVersion> versions { get; set; }
    }

    [ComVisibleAttribute(false)]
    public class ResourceVersion
    {
        public long version { get; set; }
        public string checksum { get; set; }
        public string sighash { get; set; }
        public DateTime created { get; set; }
        public string filename { get; set; }
        public long size { get; set; }
    }
}
