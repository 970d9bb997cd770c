using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// The nearest folder of a path that the server already knows, with the child folders still
    /// to be created beneath it.
    /// </summary>
    [ComVisible(false)]
    public class NearestParentResult
    {
        public string nearestParentPath { get; set; }
        public string nearestParentResourceId { get; set; }
        public string[] nearestParentChildFolders { get; set; }
    }
}
