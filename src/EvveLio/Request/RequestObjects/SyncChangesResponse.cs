/*
 * Result of sync/changes: the events, as a ChangeLog so its filters apply, and a microtime.
 */
using EvveLio.Request.RequestObjects;
using EvveLio.Request;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class SyncChangesResponse
    {
        public ChangeLog events { get; set; }
        public double microtime { get; set; }
    }
}
