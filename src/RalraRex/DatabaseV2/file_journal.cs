/*
 * Journal row describing one file: resource id, folder and name, hash, size, and mtime, ctime and
 * server time as longs. Rows are matched on resourceId through StackBase's where clause. populate
 * sets every field at once, and its int servertime widens into the long field.
 */
using RalraRex.Utilities;
using Newtonsoft.Json;

namespace RalraRex.DatabaseV2
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class file_journal : StackBase
    {
        public string resourceId;
        public string path = "";
        public string fileName = "";
        public string hash = "";
        public long size;
        public long mtime;
        public long ctime;
        public long servertime;

        public file_journal()
            : base()
        {
            this.SB_Where = "resourceId = @resourceId";
        }

        public void populate(string resourceId, string path, string fileName, string hash, long size, long mtime, long ctime, int servertime)
        {
            this.resourceId = resourceId;
            this.path = path;
            this.fileName = fileName;
            this.hash = hash;
            this.size = size;
            this.mtime = mtime;
            this.ctime = ctime;
            this.servertime = servertime;
        }

    }
}
