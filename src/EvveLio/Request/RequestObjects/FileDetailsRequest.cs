using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class FileDetailsRequest : RequestParams<FileDetailsResponse>
    {
        internal override string endPoint { get { return "file/details"; } }
        public List<string> resource_ids { get; set; }

        /// <summary>
        /// The ids are sent as given; their details come back as FileDetail entries in
        /// FileDetailsResponse.file_data.
        /// </summary>
        public FileDetailsRequest(List<string> resourceIds)
        {
            this.resource_ids = resourceIds;
        }
    }

    [ComVisible(false)]
    public class FileDetailsResponse
    {
        public List<FileDetail> file_data { get; set; }
    }
}
