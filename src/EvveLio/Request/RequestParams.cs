using EvveLio.Utilities;
using System.Collections.Generic;
using System.Web;
using System.Security.Cryptography;
using MellaTix.Utilities;
using System.Runtime.InteropServices;

namespace EvveLio.Request
{
    /// <summary>
    /// Error payload returned by the server, as a numeric code with a message.
    /// </summary>
    [ComVisible(false)]
    public class Error
    {
        public long code { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// Self-description of an endpoint, listing its inputs and outputs.
    /// </summary>
    [ComVisible(false)]
    public class DescribeResult
    {
        public string name { get; set; }
        public string version { get; set; }
        public string description { get; set; }
        public List<DescribeInputParameter> parameters { get; set; }
        public List<DescribeReturnParamter> returns { get; set; }
    }

    [ComVisible(false)]
    public class DescribeInputParameter
    {
        public string field { get; set; }
        public bool required { get; set; }
        public string data_type { get; set; }
        public string description { get; set; }
        public object example { get; set; }
        /// <summary>
        /// Nested parameters describe the fields inside object-typed fields.
        /// </summary>
        public List<DescribeInputParameter> parameters { get; set; }
    }

    [ComVisible(false)]
    public class DescribeReturnParamter
    {
        public string field { get; set; }
        public string data_type { get; set; }
        public string description { get; set; }
        public object example { get; set; }
        public List<DescribeReturnParamter> parameters { get; set; }
    }
}
