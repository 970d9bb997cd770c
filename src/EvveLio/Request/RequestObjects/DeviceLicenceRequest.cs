using System;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class DeviceLicenceRequest : RequestParams<DeviceLicenceResponse>
    {
        internal override string endPoint { get { return "device/licence"; } }
    }

    [ComVisible(false)]
    public class DeviceLicenceResponse
    {
        public DateTime expiry_date { get; set; }
        public long licence_id { get; set; }
        public string licence_type { get; set; }
        public long space_allocated { get; set; }
        public bool unlimited { get; set; }
        public string licence_display { get; set; }
        public bool primary_device { get; set; }
        public string powered_by { get; set; }
    }
}
