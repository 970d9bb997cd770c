/*
 * Disposable contract that says whether a file or directory path is allowed and signals when its
 * restriction settings change.
 */
using System;

namespace CyteRix.Models
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IFileBrowserCheckRestriction : IDisposable
    {
        bool isFileCheckAllowed(string filePath);

        bool isDirectoryAllowed(string dirPath);

        event EventHandler RestrictionSettingsChanged;
    }
}
