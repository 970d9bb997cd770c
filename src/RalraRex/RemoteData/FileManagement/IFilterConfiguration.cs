using System.Collections.Generic;

namespace RalraRex.RemoteData.FileManagement
{
    /// <summary>
    /// What FileFilter leaves out of a backup. Keys are upper case: extensions without the dot,
    /// file name prefixes, full folder paths.
    /// </summary>
    public interface IFilterConfiguration
    {
        Dictionary<string, bool> invalidFileExtensions { get; }
        Dictionary<string, bool> invalidFilePrefixes { get; }
        Dictionary<string, bool> disallowedFolders { get; }
        Dictionary<string, string> invalidFileHashes { get; }
    }
}
