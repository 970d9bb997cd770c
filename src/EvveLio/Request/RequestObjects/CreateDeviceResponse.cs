/*
 * Result of device/create: a single success flag.
 */
using EvveLio.Request.RequestObjects;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class CreateDeviceResponse
    {
        public bool success { get; set; }
    }
}
