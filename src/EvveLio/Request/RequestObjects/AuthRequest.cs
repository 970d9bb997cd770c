using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Signs a user in for a device; the token returned is sent with every later call.
    /// </summary>
    [ComVisible(false)]
    public class AuthRequest : RequestParams<AuthResponse>
    {
        internal override string endPoint { get { return "auth/token"; } }
        public string username { get; set; }
        public string app_secret { get; set; }
        public string app_name_key { get; set; }
        public string password { get; set; }
        public string device_id { get; set; }
        public long partner_id { get; set; }

        public AuthRequest(string username, string appSecret, string appNameKey, string password, string deviceId, long partnerId)
        {
            this.username = username;
            this.app_secret = appSecret;
            this.app_name_key = appNameKey;
            this.password = password;
            this.device_id = deviceId;
            this.partner_id = partnerId;
        }
    }

    [ComVisible(false)]
    public class AuthResponse
    {
        public string token { get; set; }
    }
}
