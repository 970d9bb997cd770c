using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Reports files that the backup run found at risk.
    /// </summary>
    [ComVisible(false)]
    public class GhostFilesRequest : RequestParams<GhostFilesResponse>
    {
        internal override string endPoint { get { return "device/riskfiles"; } }
        public string files { get; set; }

        /// <summary>
        /// files is one string, not a list, so several paths must be packed into it before sending.
        /// </summary>
        public GhostFilesRequest(string files)
        {
            this.files = files;
        }
    }

    [ComVisible(false)]
    public class GhostFilesResponse
    {
        public long files_recorded { get; set; }
    }
}
