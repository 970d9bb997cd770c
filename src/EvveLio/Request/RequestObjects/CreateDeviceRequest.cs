/*
 * Request body for the device/create endpoint, carrying a device name and type.
 */
using MellaTix.Utilities;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class CreateDeviceRequest : RequestParams<CreateDeviceResponse>
    {
        /// <summary>
        /// Appended to the API address by execute to form the URL.
        /// </summary>
        internal override string endPoint { get { return "device/create"; } }
        public string device_name { get; set; }
        /// <summary>
        /// Sent as the enum member's name because execute serializes with StringEnumConverter.
        /// </summary>
        public DeviceType device_type { get; set; }

        public CreateDeviceRequest(string device_name, DeviceType device_type)
        {
            this.device_name = device_name;
            this.device_type = device_type;
        }
    }
}
