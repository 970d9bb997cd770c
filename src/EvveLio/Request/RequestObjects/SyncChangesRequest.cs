/*
 * Request body for sync/changes: a last-check time and a limit on the number of events.
 */
using EvveLio.Request.RequestObjects;
using MellaTix.Utilities;

namespace EvveLio.Request.RequestObjects
{
    internal class SyncChangesRequest : RequestParams<SyncChangesResponse>
    {
        internal override string endPoint { get { return "sync/changes"; } }
        /// <summary>
        /// A double, matching the microtime values on change items.
        /// </summary>
        public double last_check { get; set; }
        public long limit { get; set; }

        public SyncChangesRequest(double lastCheck, long limit)
        {
            this.last_check = lastCheck;
            this.limit = limit;
        }
    }
}
