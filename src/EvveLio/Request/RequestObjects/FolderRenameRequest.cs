using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class FolderRenameRequest : RequestParams<FolderRenameResponse>
    {
        internal override string endPoint { get { return "folder/rename"; } }
        public List<FolderRenameRequestItem> folders { get; set; }
        public DataSet dataset { get; set; }

        /// <summary>
        /// Same shape as a file rename, but sent to folder/rename with the list under folders
        /// instead of files.
        /// </summary>
        public FolderRenameRequest(List<FolderRenameRequestItem> folders, DataSet dataset)
        {
            this.folders = folders;
            this.dataset = dataset;
        }
    }

    [ComVisible(false)]
    public class FolderRenameRequestItem
    {
        public string resource_id { get; set; }
        public string new_name { get; set; }

        public FolderRenameRequestItem(string resourceId, string newName)
        {
            this.resource_id = resourceId;
            this.new_name = newName;
        }
    }

    [ComVisible(false)]
    public class FolderRenameResponse
    {
        public List<FolderRenameResponseItem> folders { get; set; }
    }

    /// <summary>
    /// Results are keyed by resource_id, because rename items carry no ikey.
    /// </summary>
    [ComVisible(false)]
    public class FolderRenameResponseItem
    {
        public string resource_id { get; set; }
        public OperationResult operation_result { get; set; }
        public Error error { get; set; }
    }
}
