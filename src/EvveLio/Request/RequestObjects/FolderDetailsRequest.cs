using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class FolderDetailsRequest : RequestParams<FolderDetailsResponse>
    {
        internal override string endPoint { get { return "folder/details"; } }
        public List<string> resource_ids { get; set; }

        /// <summary>
        /// The ids are sent as given; their details come back as FolderDetail entries in
        /// FolderDetailsResponse.folder_data.
        /// </summary>
        public FolderDetailsRequest(List<string> resourceIds)
        {
            this.resource_ids = resourceIds;
        }
    }

    [ComVisible(false)]
    public class FolderDetailsResponse
    {
        public List<FolderDetail> folder_data { get; set; }
    }
}
