using System;
using System.IO;
using System.Linq;

namespace RalraRex.RemoteData.FileManagement
{
    /// <summary>
    /// Applies an IFilterConfiguration; no configuration leaves everything allowed.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class FileFilter
    {
        /// <summary>
        /// System and temporary files, files with an excluded extension and files whose name starts
        /// with an excluded prefix are not allowed.
        /// </summary>
        public static bool fileIsAllowed(string path, IFilterConfiguration config, FileAttributes attributes)
        {
            if (config == null) return true;
            if ((attributes & (FileAttributes.System | FileAttributes.Temporary)) != 0) return false;

            string name = path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1).ToUpper();
            int dot = name.LastIndexOf('.');
            if (dot >= 0 && config.invalidFileExtensions.ContainsKey(name.Substring(dot + 1))) return false;
            return !config.invalidFilePrefixes.Keys.Any(prefix => prefix.Length > 0 && name.StartsWith(prefix.ToUpper()));
        }

        /// <summary>
        /// A disallowed folder and everything below it are not allowed. Empty entries (special
        /// folders this system lacks) match nothing.
        /// </summary>
        public static bool folderIsAllowed(string path, IFilterConfiguration config)
        {
            if (config == null) return true;
            string folder = path.Replace('/', '\\').TrimEnd('\\').ToUpper();
            foreach (string key in config.disallowedFolders.Keys)
            {
                string disallowed = key.Replace('/', '\\').TrimEnd('\\');
                if (disallowed.Length > 0 && (folder == disallowed || folder.StartsWith(disallowed + "\\"))) return false;
            }
            return true;
        }
    }
}
