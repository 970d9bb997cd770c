/*
 * One change event for a resource, as returned by sync/changes. ChangeLog groups items by
 * resource_id, keeps the largest microtime and filters on resource_type.
 */
using System;
using MellaTix;
using MellaTix.Utilities;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class ChangeLogItem
    {
        public ResourceStatus current_state { get; set; }
        public SyncEvent event_type { get; set; }
        public long file_size { get; set; }
        /// <summary>
        /// The sole ordering key used by FilterToCurrentState; event_time plays no part there.
        /// </summary>
        public double microtime { get; set; }
        public DateTime event_time { get; set; }
        public string parent_resource { get; set; }
        public string resource_id { get; set; }
        public int version { get; set; }
        public string checksum { get; set; }
        public ResourceType resource_type { get; set; }
        public string resource_name { get; set; }
        public string source_id { get; set; }
    }
}
