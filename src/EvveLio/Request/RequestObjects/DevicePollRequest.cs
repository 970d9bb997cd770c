/*
 * Request body for device/poll carrying an application version.
 */
using MellaTix.Utilities;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class DevicePollRequest : RequestParams<DevicePollResponse>
    {
        internal override string endPoint { get { return "device/poll"; } }
        /// <summary>
        /// Passed in by the caller, separately from the APP_VERSION constant that execute puts in
        /// auth.
        /// </summary>
        public string app_version { get; set; }

        public DevicePollRequest(string appVersion)
        {
            app_version = appVersion;
        }
    }
}
