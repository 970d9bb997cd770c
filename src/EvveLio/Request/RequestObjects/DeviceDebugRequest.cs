using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Sends timed debug markers (for example "app_backup_complete") for the device.
    /// </summary>
    [ComVisible(false)]
    public class DeviceDebugRequest : RequestParams<DeviceDebugResponse>
    {
        internal override string endPoint { get { return "device/debug"; } }
        public List<DeviceDebugListItem> keys { get; set; }
    }

    [ComVisible(false)]
    public class DeviceDebugListItem
    {
        public string key { get; set; }
        public DateTime time { get; set; }
        public string value { get; set; }

        public DeviceDebugListItem(string key, DateTime time, string value)
        {
            this.key = key;
            this.time = time;
            this.value = value;
        }
    }

    [ComVisible(false)]
    public class DeviceDebugResponse
    {
        public long keys_recorded { get; set; }
    }
}
