/*
 * Constants and the scheme used to build API request URLs.
 */
using System.Runtime.InteropServices;

namespace EvveLio.Request
{
    [ComVisible(false)]
    public static class RequestConfig
    {
        public const string FLOW_VERSION = "1.0.0";
        public const string APP_VERSION = "1.4.1.6";

        /// <summary>
        /// Read once when the class is first used, from the ApiProtocol app setting, with https
        /// used when the setting is absent. As a public static field it can be changed at run time.
        /// </summary>
        public static string Protocol = System.Configuration.ConfigurationManager.AppSettings["ApiProtocol"] ?? "https";
    }
}
