/*
 * Defines the request for the account's default extension exclusions and the response it returns.
 * The response's ToString normalises the comma-separated list into bare extensions.
 */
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
        /// For example, " .tmp, .log,bak" becomes "tmp,log,bak". Empty entries are kept, so "a,,b"
        /// stays "a,,b". A null or empty list gives "".
        /// </summary>
        public override string ToString()
        {
            if(string.IsNullOrEmpty(this.exclude))
                return "";
            
            string[] elements = this.exclude.Split(new char[]{','});

            for (int i = 0; i < elements.Length; i++)
            {
                // Spaces are trimmed before the dot is stripped, so " .tmp" yields "tmp".
                elements[i] = elements[i].Trim().TrimStart(new char[] { '.' });
            }

            return String.Join(",", elements);
        }
    }
}
