/*
 * Request and response shapes for the account details call: the request adds only its endpoint
 * path to RequestParams, and the response carries the account's fields.
 */
using System;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
	[ComVisible(false)]
	public class AccountDetailsRequest : RequestParams<AccountDetailsResponse>
	{
		override internal string endPoint
		{
			get { return "account/details"; }
		}

	}

	[ComVisible(false)]
	public class AccountDetailsResponse
	{
		public DateTime created { get; set; }
		public long sub_accounts { get; set; }
		public long devices { get; set; }
		public string currency { get; set; }
		public long discount { get; set; }
		public long renewal_dicount { get; set; }
	}
}
