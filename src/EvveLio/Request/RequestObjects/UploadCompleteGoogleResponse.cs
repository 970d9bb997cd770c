/*
 * Response holding a list of per-item results under upload_results.
 */
using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class UploadCompleteGoogleResponse
    {
        public List<UploadCompleteGoogleResponseItem> upload_results { get; set; }
    }
}
