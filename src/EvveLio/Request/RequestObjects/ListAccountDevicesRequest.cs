using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class ListAccountDevicesRequest : RequestParams<ListAccountDevicesResponse>
    {
        /// <summary>
        /// Sends no fields of its own; the answer is the account's device list.
        /// </summary>
        internal override string endPoint { get { return "account/devices"; } }
    }

    [ComVisible(false)]
    public class ListAccountDevicesResponse
    {
        public List<Device> devices { get; set; }
    }

    [ComVisible(false)]
    public class Device
    {
        public string device_id { get; set; }
        public string device_name { get; set; }
        public DeviceType device_type { get; set; }
    }
}
