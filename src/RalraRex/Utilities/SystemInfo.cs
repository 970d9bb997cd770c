using System;
using System.IO;
using System.Management;

namespace RalraRex.Utilities
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class SystemInfo
    {
        /// <summary>
        /// The folder of the program's executable.
        /// </summary>
        public static string getAppPath()
        {
            return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// The working folder for temporary, queue and signature files, created when missing.
        /// </summary>
        public static string getResourceDir()
        {
            string dir = Path.Combine(getAppPath(), "Resources");
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// True for a folder on a share or on a mapped network drive.
        /// </summary>
        public static bool folderIsRedirectedToServer(string path)
        {
            if (path.StartsWith(@"\\")) return true;
            try
            {
                return new DriveInfo(Path.GetPathRoot(path)).DriveType == DriveType.Network;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The disk behind a drive such as "E:" or "E:\", read from WMI; throws where WMI has no answer.
        /// </summary>
        public static RemovableDeviceInfo getRemoveableDeviceInfoByDriveLetter(string drive)
        {
            string letter = drive.Substring(0, 2);
            string partitions = "ASSOCIATORS OF {Win32_LogicalDisk.DeviceID='" + letter + "'} WHERE AssocClass = Win32_LogicalDiskToPartition";
            using (var partitionSearcher = new ManagementObjectSearcher(partitions))
            {
                foreach (ManagementObject partition in partitionSearcher.Get())
                {
                    string disks = "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partition["DeviceID"] + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition";
                    using (var diskSearcher = new ManagementObjectSearcher(disks))
                    {
                        foreach (ManagementObject disk in diskSearcher.Get())
                        {
                            return new RemovableDeviceInfo
                            {
                                Serial = Convert.ToString(disk["SerialNumber"]).Trim(),
                                Manufacturer = Convert.ToString(disk["Manufacturer"]),
                                Model = Convert.ToString(disk["Model"]),
                                Partitions = Convert.ToInt32(disk["Partitions"]),
                                Capacity = Convert.ToInt64(disk["Size"])
                            };
                        }
                    }
                }
            }
            throw new IOException("No disk found for drive " + drive);
        }
    }
}
