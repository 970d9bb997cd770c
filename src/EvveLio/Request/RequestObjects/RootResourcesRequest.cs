using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Asks for the resource ids of the device's backup root and of the sync root.
    /// </summary>
    [ComVisible(false)]
    public class RootResourcesRequest : RequestParams<RootResourcesResponse>
    {
        internal override string endPoint { get { return "device/roots"; } }
    }

    [ComVisible(false)]
    public class RootResourcesResponse
    {
        public string device_root { get; set; }
        public string sync_root { get; set; }
    }
}
