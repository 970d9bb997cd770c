/*
 * Request whose endpoint is "device/ignore", typed by its generic argument to a
 * DeviceIgnoreResponse.
 */
namespace EvveLio.Request.RequestObjects
{
    internal class DeviceIgnoreRequest : RequestParams<DeviceIgnoreResponse>
    {
        #region Overrides

        // target API url
        internal override string endPoint
        {
            get { return "device/ignore"; }
        }

        #endregion
    }
}
