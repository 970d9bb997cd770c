/*
 * Plain holder for the six string values a signed upload carries: bucket, key, policy, signature,
 * acl and access id.
 */
using System;

namespace EvveLio.Request.RequestObjects
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class GoogleSignedUpload
    {
        public String bucket { get; set; }

        public String key { get; set; }

        public String policy { get; set; }

        public String signature { get; set; }

        public String acl { get; set; }

        public String GoogleAccessId { get; set; }
    }
}
