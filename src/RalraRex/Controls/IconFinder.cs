using System;
using System.Drawing;
using System.IO;
using BlackFox.Win32;

namespace RalraRex.Controls
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class IconFinder
    {
        /// <summary>
        /// The shell's icon for the file's type; a file without an extension, or one whose icon
        /// cannot be had, gets the plain file icon.
        /// </summary>
        public static Image getDefaultFileIconImage(string path, bool small)
        {
            Icons.SystemIconSize size = small ? Icons.SystemIconSize.Small : Icons.SystemIconSize.Large;
            try
            {
                return Icons.IconFromExtension(Path.GetExtension(path), size).ToBitmap();
            }
            catch (Exception)
            {
                return CyteRix.Properties.Resources.fileicon;
            }
        }
    }
}
