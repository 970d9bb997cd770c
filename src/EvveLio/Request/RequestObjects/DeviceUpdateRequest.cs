using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class DeviceUpdateRequest : RequestParams<DeviceUpdateResponse>
    {
        internal override string endPoint { get { return "device/update"; } }
        public string device_name { get; set; }
        public DeviceType device_type { get; set; }
        public string app_version { get; set; }

        public DeviceUpdateRequest(string deviceName, DeviceType deviceType, string appVersion)
        {
            this.device_name = deviceName;
            this.device_type = deviceType;
            this.app_version = appVersion;
        }
    }

    [ComVisible(false)]
    public class DeviceUpdateResponse
    {
        public bool success { get; set; }
    }
}
