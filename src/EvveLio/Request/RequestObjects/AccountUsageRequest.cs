using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class AccountUsageRequest : RequestParams<AccountUsageResponse>
    {
        internal override string endPoint { get { return "account/usage"; } }
    }

    [ComVisible(false)]
    public class AccountUsageResponse
    {
        public long bytes_stored { get; set; }
        public long files_stored { get; set; }
    }
}
