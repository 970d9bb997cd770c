/*
 * Request body for folder/resources, listing one folder's contents.
 */
using MellaTix.Utilities;
using EvveLio.Request.RequestObjects;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class ListFolderResourcesRequest : RequestParams<ListFolderResourcesResponse>
    {
        internal override string endPoint { get { return "folder/resources"; } }
        public string folder_id { get; set; }
        /// <summary>
        /// The three flags are not set by the constructor, so they are sent as false unless
        /// assigned.
        /// </summary>
        public bool include_detail { get; set; }
        public bool exclude_files { get; set; }
        public bool exclude_folders { get; set; }

        public ListFolderResourcesRequest(string folderId)
        {
            folder_id = folderId;
        }
    }
}
