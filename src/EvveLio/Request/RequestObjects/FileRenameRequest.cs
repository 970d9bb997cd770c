using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class FileRenameRequest : RequestParams<FileRenameResponse>
    {
        internal override string endPoint { get { return "file/rename"; } }
        public List<FileRenameRequestItem> files { get; set; }
        public DataSet dataset { get; set; }

        /// <summary>
        /// The list and dataset are stored by reference as passed; nothing is checked or copied
        /// here.
        /// </summary>
        public FileRenameRequest(List<FileRenameRequestItem> files, DataSet dataset)
        {
            this.files = files;
            this.dataset = dataset;
        }
    }

    [ComVisible(false)]
    public class FileRenameRequestItem
    {
        public string resource_id { get; set; }
        public string new_name { get; set; }

        public FileRenameRequestItem(string resourceId, string newName)
        {
            this.resource_id = resourceId;
            this.new_name = newName;
        }
    }

    [ComVisible(false)]
    public class FileRenameResponse
    {
        public List<FileRenameResponseItem> files { get; set; }
    }

    /// <summary>
    /// Results are keyed by resource_id, because rename items carry no ikey to match them by.
    /// </summary>
    [ComVisible(false)]
    public class FileRenameResponseItem
    {
        public string resource_id { get; set; }
        public OperationResult operation_result { get; set; }
        public Error error { get; set; }
    }
}
