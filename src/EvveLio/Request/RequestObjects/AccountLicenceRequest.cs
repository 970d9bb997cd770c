using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// The account's plan limits and add-on upgrades.
    /// </summary>
    [ComVisible(false)]
    public class AccountLicenceRequest : RequestParams<AccountLicenceResponse>
    {
        internal override string endPoint { get { return "account/licence"; } }
    }

    [ComVisible(false)]
    public class AccountLicenceResponse
    {
        public long sync_space { get; set; }
        public bool allow_network_drives { get; set; }
        public bool allow_external_drives { get; set; }
        public bool business_account { get; set; }
        public long restricted_size_limit { get; set; }
        public bool active_subscription { get; set; }
        public bool restricted_upload_size { get; set; }
        public long upload_size_limit { get; set; }
        public bool account_deleted { get; set; }
        public bool show_complete_report { get; set; }
        public bool auto_video_backup { get; set; }
        public List<AccountLicenceUpgrade> upgrades { get; set; }
    }

    [ComVisible(false)]
    public class AccountLicenceUpgrade
    {
        public string licence_type { get; set; }
        public DateTime expiry_date { get; set; }
    }
}
