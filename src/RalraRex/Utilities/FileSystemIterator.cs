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

        public delegate bool ProcessFileHandler(Info fileInfo);
        public delegate bool FolderGoNoGo(string folderPath);

        public static bool RecurseFileSystem(string directory, ProcessFileHandler fileHandler, FolderGoNoGo dirGoNoGo, ManualResetEvent pauseHandle, ref bool stopFlag)
        {
            IntPtr HANDLE_INVALID = new IntPtr(-1);
            IntPtr hFile = HANDLE_INVALID;
            try
            {
                WIN32_FIND_DATAW wfd;

                hFile = FindFirstFileW(directory + @"\*", out wfd);

                if (hFile != HANDLE_INVALID)
                {
                    do
                    {
                        // Check stop flag
                        if (stopFlag)
                        {
                            return false;
                        }

                        // Check pause handle
                        if (pauseHandle != null)
                        {
                            pauseHandle.WaitOne();
                        }

                        if (wfd.cFileName == ".")
                        {
                            continue; // current
                        }
                        if (wfd.cFileName == "..")
                        {
                            continue; // parent
                        }

                        string fullPathName = directory + (directory.EndsWith(@"\") ? "" : @"\") + wfd.cFileName;

                        bool isDirectory = false;
                        bool continueProcessing = true;

                        if ((wfd.dwFileAttributes & FileAttributes.Directory) != 0)
                        {
                            isDirectory = true;

                            if (!dirGoNoGo(fullPathName))
                            {
                                continue;
                            }
                            continueProcessing = RecurseFileSystem(fullPathName, fileHandler, dirGoNoGo, pauseHandle, ref stopFlag);
                            if (continueProcessing)
                            {
                                continue;
                            }
                            else
                            {
                                return true;
                            }
                        }

                        try
                        {
                            continueProcessing = fileHandler(new Info()
                            {
                                CreatedDate = convertFileTime(wfd.ftCreationTime),
                                ModifiedDate = convertFileTime(wfd.ftLastWriteTime),
                                IsDirectory = isDirectory,
                                Path = fullPathName,
                                Size = wfd.nFileSizeLow + wfd.nFileSizeHigh * 4L * 1024L * 1024L * 1024L,
                                FileName = wfd.cFileName,
                                FileAttributes=wfd.dwFileAttributes
                            });
                        }
                        catch(Exception ex)
                        {

                        }

                        if (!continueProcessing)
                        {
                            return true;
                        }
                    } while (FindNextFile(hFile, out wfd));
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
            return true;
        }
        

        public static DateTime convertFileTime(System.Runtime.InteropServices.ComTypes.FILETIME filetime)
        {
            Int64 highBits = filetime.dwHighDateTime;
            highBits = highBits << 32;

            return DateTime.FromFileTimeUtc(highBits + (uint)filetime.dwLowDateTime).ToLocalTime();
        }
    }
}
