using System;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class FileDetail
    {
        public string resource_id { get; set; }
        public string parent_resource { get; set; }
        public string filename { get; set; }
        public long size { get; set; }
        public string checksum { get; set; }
        public int version { get; set; }
        public DateTime modified { get; set; }
        public ResourceStatus state { get; set; }

        /// <summary>
        /// Copies a file record into a change log entry typed as file; filename becomes
        /// resource_name and modified becomes event_time.
        /// </summary>
        public ChangeLogItem convertToChangeLogItem()
        {
            return new ChangeLogItem() { current_state = state, resource_id = resource_id, parent_resource = parent_resource, resource_name = filename, resource_type = ResourceType.file, file_size = size, checksum = checksum, version = version, event_time = modified };
        }
    }
}
