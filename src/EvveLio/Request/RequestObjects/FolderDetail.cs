using System;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class FolderDetail
    {
        public string resource_id { get; set; }
        public string parent_resource { get; set; }
        public string folder_name { get; set; }
        public ResourceStatus state { get; set; }

        /// <summary>
        /// A folder entry carries no size, checksum, version or event time; those fields keep their
        /// default values.
        /// </summary>
        public ChangeLogItem convertToChangeLogItem()
        {
            return new ChangeLogItem() { current_state = state, resource_id = resource_id, parent_resource = parent_resource, resource_name = folder_name, resource_type = ResourceType.folder };
        }
    }
}
