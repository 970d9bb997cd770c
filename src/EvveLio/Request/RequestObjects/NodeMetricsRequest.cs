/*
 * Request body for node/metrics; it adds no fields of its own.
 */
using MellaTix.Utilities;
using EvveLio.Request.RequestObjects;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class NodeMetricsRequest : RequestParams<NodeMetricsResponse>
    {
        internal override string endPoint { get { return "node/metrics"; } }
    }
}
