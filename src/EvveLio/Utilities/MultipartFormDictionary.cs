/*
 * A string-to-string dictionary that renders its entries as multipart/form-data parts.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace EvveLio.Utilities
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class MultipartFormDictionary : Dictionary<String,String>
    {
        public MultipartFormDictionary(): base()
        {
        }

        public String toFormParts(String formBoundary)
        {
            StringBuilder result = new StringBuilder();
            foreach (KeyValuePair<string, string> value in this)
            {
                // Each entry becomes --boundary, CRLF, a Content-Disposition line naming the key,
                // a blank line, the value and CRLF; boundary b with pair x=1 gives --b, then
                // name="x", a blank line and 1. No closing boundary is appended here.
                result.Append(String.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", 
                    formBoundary, value.Key, value.Value));
            }
            return result.ToString();
        }
    }
}
