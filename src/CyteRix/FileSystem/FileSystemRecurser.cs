/*
 * Holds a class whose constructor and Recurse method do no work when called.
 */
using CyteRix.Win32;
using System.Runtime.InteropServices;

namespace CyteRix.FileSystem
{
    [ComVisible(false)]
    public class FileSystemRecurser
    {
        public FileSystemRecurser()
        {

        }

        public void Recurse()
        {

        }
    }
}
