/*
 * Request body for grid/ping; it adds no fields beyond auth and user_id.
 */
using MellaTix.Utilities;
using EvveLio.Request.RequestObjects;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class GridPingRequest : RequestParams<GridPingResponse>
    {
        internal override string endPoint { get { return "grid/ping"; } }
    }
}
