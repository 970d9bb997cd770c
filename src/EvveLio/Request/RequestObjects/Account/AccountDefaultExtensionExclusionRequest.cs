using System;
using System.Linq;

namespace EvveLio.Request.RequestObjects.Account
{
    class AccountDefaultExtensionExclusionRequest : RequestParams<AccountDefaultExtensionExclusionsResponse>
    {
        internal override string endPoint
        {
            get { return "account/extexclude"; }
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class AccountDefaultExtensionExclusionsResponse
    {
        public bool force { get; set; }
        public string exclude { get; set; }

        /// <summary>
        /// Turns the list into comma-joined extensions without the leading dot, e.g. ".exe,.tmp"
        /// becomes "exe,tmp". Null or empty gives "".
        /// </summary>
        public override string ToString()
        {
            if(string.IsNullOrEmpty(this.exclude))
                return "";
            
            string[] elements = this.exclude.Split(new char[]{','});

            for (int i = 0; i < elements.Length; i++)
            {
                // The dot is stripped before spaces are trimmed, so " .tmp" keeps its dot and
                // yields ".tmp".
                elements[i] = elements[i].TrimStart(new char[] { '.' }).Trim();
            }

            return String.Join(",", elements);
        }
    }
}
