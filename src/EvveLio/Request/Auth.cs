/*
 * Credentials and client details. RequestParams.execute serializes them as the auth object of
 * every request body. The static auth property is a single process-wide slot.
 */
using EvveLio.Utilities;
using System.Runtime.InteropServices;

namespace EvveLio.Request
{
    [ComVisible(false)]
    public class Auth
    {
        public string token { get; set; }
        public string secret { get; set; }
        /// <summary>
        /// execute fills this with the current UTC time in Unix seconds.
        /// </summary>
        public long app_time { get; set; }
        public string app_version { get; set; }

        /// <summary>
        /// Shared by the whole process; nothing in this class sets it.
        /// </summary>
        public static Auth auth { get; set; }

        public Auth(string token, string secret, long app_time, string app_version)
        {
            this.token = token;
            this.secret = secret;
            this.app_time = app_time;
            this.app_version = app_version;
        }
    }
}
