/*
 * Result of node/metrics: a load string and a set of health-check flags.
 */
using EvveLio.Utilities;
using MellaTix.Utilities;
using System.Resources;
using EvveLio.DataTransfer;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class NodeMetricsResponse
    {
        public string server_load { get; set; }
        public bool mysql_read_check { get; set; }
        public bool cassandra_write_check { get; set; }
        public bool cassandra_read_check { get; set; }
        public bool membase_check { get; set; }
    }
}
