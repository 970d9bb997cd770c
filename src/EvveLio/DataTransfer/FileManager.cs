using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace EvveLio.DataTransfer
{
    /// <summary>
    /// File helpers shared by the uploads, downloads and rdiff runs: temporary files, MD5 sums
    /// (lowercase hex) and the working directory that holds the rdiff tool.
    /// </summary>
    [ComVisible(false)]
    public static class FileManager
    {
        private static string _workingDir = AppDomain.CurrentDomain.BaseDirectory;

        public static string getWorkingDir()
        {
            return _workingDir;
        }

        public static void setWorkingDir(string workingDir)
        {
            _workingDir = workingDir;
        }

        /// <summary>
        /// A new path in the temp folder; the file itself is not created.
        /// </summary>
        public static string getRandomFileName()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".tmp");
        }

        public static byte[] getByteArrayFromFile(string filePath, VSS.IFileAccessor fileAccessor)
        {
            using (Stream stream = fileAccessor.getFileStream(filePath))
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public static string writeBytesToRandomFile(byte[] data)
        {
            string path = getRandomFileName();
            File.WriteAllBytes(path, data);
            return path;
        }

        public static string getMD5FromFile(string filePath, VSS.IFileAccessor fileAccessor)
        {
            using (Stream stream = fileAccessor.getFileStream(filePath))
            using (MD5 md5 = MD5.Create())
            {
                return toHex(md5.ComputeHash(stream));
            }
        }

        public static string getMD5FromByteArray(byte[] data)
        {
            return EvveLio.Utilities.Hash.MD5(data);
        }

        /// <summary>
        /// The drives that are ready to be read.
        /// </summary>
        public static List<DriveInfo> getLocalDrives()
        {
            List<DriveInfo> drives = new List<DriveInfo>();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                try
                {
                    if (drive.IsReady) drives.Add(drive);
                }
                catch (Exception) { }
            }
            return drives;
        }

        private static string toHex(byte[] hash)
        {
            return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
        }
    }
}
