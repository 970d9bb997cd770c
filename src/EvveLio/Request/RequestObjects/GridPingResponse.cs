/*
 * Result of grid/ping: one timestamp.
 */
using EvveLio.Request.RequestObjects;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class GridPingResponse
    {
        public long timestamp { get; set; }
    }
}
