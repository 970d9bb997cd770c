using System;
using System.IO;

namespace RalraRex.Utilities
{
    /// <summary>
    /// One entry found by FileSystemIterator.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Info
    {
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public bool IsDirectory { get; set; }
        public string Path { get; set; }
        public string FileName { get; set; }
        public long Size { get; set; }
        public FileAttributes FileAttributes { get; set; }
    }
}
