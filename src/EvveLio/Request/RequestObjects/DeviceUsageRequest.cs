using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class DeviceUsageRequest : RequestParams<DeviceUsageResponse>
    {
        internal override string endPoint { get { return "device/usage"; } }
    }

    [ComVisible(false)]
    public class DeviceUsageResponse
    {
        public long backup_bytes_stored { get; set; }
        public long backup_files_stored { get; set; }
        public long sync_bytes_stored { get; set; }
    }
}
