/*
 * Result of device/poll: two IP strings.
 */
using EvveLio.Request.RequestObjects;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class DevicePollResponse
    {
        public string connecting_ip { get; set; }
        public string last_ip { get; set; }
    }
}
