/*
 * Result of folder/resources: the folders and files found.
 */
using System.Collections.Generic;
using EvveLio.Utilities;
using MellaTix.Utilities;
using System.Resources;
using EvveLio.DataTransfer;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class ListFolderResourcesResponse
    {
        public List<FolderDetail> folders { get; set; }
        public List<FileDetail> files { get; set; }
    }
}
