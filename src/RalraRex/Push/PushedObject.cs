/*
 * Declares two plain property holders for push data: a push type paired with an untyped payload,
 * and a sync notice with two flags and a device id.
 */
using System.Runtime.InteropServices;
using MellaTix.Utilities;
using MellaTix.PushClient;
using MellaTix.Layout;
using MellaTix.Communication;
using MellaTix.ControllerGateway;
using MellaTix;
using MellaTix.LoadHandlers;

namespace RalraRex.Push
{
    [ComVisibleAttribute(false)]
    public class PushedObject
    {
        public PushType push_type { get; set; }
        /// <summary>
        /// Typed as object, so this class places no constraint on the payload's shape.
        /// </summary>
        public object data { get; set; }
    }

    [ComVisibleAttribute(false)]
    public class SyncNotifyMessage
    {
        public bool sync { get; set; }
        public bool settings { get; set; }
        public string device_id { get; set; }
    }


}
