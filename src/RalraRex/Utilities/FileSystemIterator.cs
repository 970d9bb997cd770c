/*
 * Walks a directory tree depth first, handing each file to a caller's callback while another
 * callback decides which subfolders to enter. RecurseFileSystem lists entries through System.IO
 * and finishes each approved subfolder before the next entry. It returns false as soon as the stop
 * flag, the file callback or a nested call asks to stop, and that false unwinds every level. A
 * reset ManualResetEvent holds the walk between entries. convertFileTime separately turns a Win32
 * FILETIME into local time.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.IO;
using System.Threading;

using System.ServiceModel;

namespace RalraRex.Utilities
{
    [ComVisible(false)]
    public class FileSystemIterator
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern IntPtr FindFirstFileW(
           string lpFileName,
           out WIN32_FIND_DATAW lpFindFileData);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern bool FindNextFile(
           IntPtr hFindFile,
           out WIN32_FIND_DATAW lpFindFileData);

        [DllImport("kernel32.dll")]
        static extern bool FindClose(
           IntPtr hFindFile);

        /// <summary>
        /// Returning false halts the entire walk, not just the current folder.
        /// </summary>
        public delegate bool ProcessFileHandler(Info fileInfo);
        /// <summary>
        /// Returning false skips that folder and everything beneath it, while the walk continues
        /// with its siblings.
        /// </summary>
        public delegate bool FolderGoNoGo(string folderPath);

        public static bool RecurseFileSystem(string directory, ProcessFileHandler fileHandler, FolderGoNoGo dirGoNoGo, ManualResetEvent pauseHandle, ref bool stopFlag)
        {
            IntPtr HANDLE_INVALID = new IntPtr(-1);
            IntPtr hFile = HANDLE_INVALID;
            try
            {
                // kernel32's FindFirstFileW is absent under Mono: the entries come from System.IO.
                {
                    // Any exception here, such as an unreadable or missing folder, lands in the
                    // empty catch below. The rest of this folder is skipped and true is returned,
                    // so the parent moves on to its next entry.
                    foreach (FileSystemInfo wfd in new DirectoryInfo(directory).EnumerateFileSystemInfos())
                    {
                        // Check stop flag
                        if (stopFlag)
                        {
                            // The flag is read through ref before every entry, so setting the
                            // caller's variable, even from inside a handler, stops the walk at the
                            // next entry.
                            return false;
                        }

                        // Check pause handle
                        if (pauseHandle != null)
                        {
                            // A reset event blocks here until it is set again; passing null
                            // disables pausing.
                            pauseHandle.WaitOne();
                        }

                        if (wfd.Name == ".")
                        {
                            continue; // current
                        }
                        if (wfd.Name == "..")
                        {
                            continue; // parent
                        }

                        // The system's own separator: a backslash after the Unix root ("/\tmp") names no folder.
                        string fullPathName = Path.Combine(directory, wfd.Name);

                        bool isDirectory = false;
                        bool continueProcessing = true;

                        if ((wfd.Attributes & FileAttributes.Directory) != 0)
                        {
                            isDirectory = true;

                            // Folders never reach fileHandler. A false from dirGoNoGo skips the
                            // folder and its whole subtree.
                            if (!dirGoNoGo(fullPathName))
                            {
                                continue;
                            }
                            // A false from the nested walk means a stop was requested below, so it
                            // is passed up at once instead of moving to the next entry.
                            continueProcessing = RecurseFileSystem(fullPathName, fileHandler, dirGoNoGo, pauseHandle, ref stopFlag);
                            if (continueProcessing)
                            {
                                continue;
                            }
                            else
                            {
                                return false;
                            }
                        }

                        try
                        {
                            // Non-folder entries are FileInfo, hence the cast for Length. If the
                            // handler or Length throws, continueProcessing keeps its initial true
                            // and the walk goes on.
                            continueProcessing = fileHandler(new Info()
                            {
                                CreatedDate = wfd.CreationTime,
                                ModifiedDate = wfd.LastWriteTime,
                                IsDirectory = isDirectory,
                                Path = fullPathName,
                                Size = ((FileInfo)wfd).Length,
                                FileName = wfd.Name,
                                FileAttributes=wfd.Attributes
                            });
                        }
                        catch(Exception ex)
                        {

                        }

                        if (!continueProcessing)
                        {
                            return false;
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (hFile != HANDLE_INVALID)
                {
                    FindClose(hFile);
                }
            }
            // Reached when every entry was handled or enumeration threw; only a stop request
            // returns false.
            return true;
        }
        

        /// <summary>
        /// Joins the two 32-bit halves into the 64-bit count FromFileTimeUtc expects. The uint cast
        /// keeps a low half whose top bit is set from being sign extended. Example: high 1 and low
        /// -1 give 4294967296 + 4294967295 = 8589934591 rather than 4294967295.
        /// </summary>
        public static DateTime convertFileTime(System.Runtime.InteropServices.ComTypes.FILETIME filetime)
        {
            Int64 highBits = filetime.dwHighDateTime;
            highBits = highBits << 32;

            return DateTime.FromFileTimeUtc(highBits + (uint)filetime.dwLowDateTime).ToLocalTime();
        }
    }
}
