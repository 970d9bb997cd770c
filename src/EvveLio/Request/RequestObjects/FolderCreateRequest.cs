/*
 * Request body for folder/create. Each item names a known path and a tree of subfolders to create
 * under it, and SubFolder nests to any depth. The constructor sets the directory separator from
 * the running system and turns on endless retry on web errors. It also asks for sync registration
 * only for the sync dataset.
 */
using System.Collections.Generic;
using MellaTix.Utilities;
using System.IO;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class FolderCreateRequest : RequestParams<FolderCreateResponse>
    {
        internal override string endPoint { get { return "folder/create"; } }
        public string directory_separator { get; set; }
        public DataSet dataset { get; set; }
        public List<FolderCreateRequestItem> paths { get; set; }
        public bool register_sync { get; set; }

        public FolderCreateRequest(DataSet dataset, List<FolderCreateRequestItem> folderCreateRequestItems)
        {
            this.dataset = dataset;
            this.paths = folderCreateRequestItems;
            // A one-character string, for example "\\" on Windows.
            this.directory_separator = System.IO.Path.DirectorySeparatorChar + "";
            // execute will keep resending this request every five seconds on WebException instead
            // of throwing.
            infiniteRetryOnWebException = true;
            // True only when dataset is DataSet.sync; every other dataset sends false.
            register_sync = dataset == DataSet.sync;
        }
    }

    [ComVisible(false)]
    public class FolderCreateRequestItem
    {
        public string path { get; set; }
        public List<SubFolder> folders { get; set; }

        public FolderCreateRequestItem(string knownPath, List<SubFolder> subFoldersToCreate)
        {
            this.path = knownPath;
            this.folders = subFoldersToCreate;
        }
    }

    [ComVisible(false)]
    public class SubFolder
    {
        public string folder_name { get; set; }
        public List<SubFolder> folders { get; set; }
        public SubFolder(string folderName)
        {
            this.folder_name = folderName;
            // Starts with an empty child list so children can be added straight away.
            this.folders = new List<SubFolder>();
        }
    }
}
