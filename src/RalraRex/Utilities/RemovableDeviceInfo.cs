/*
 * Describes a removable storage device. Instances come from a SystemInfo lookup by drive letter or
 * by DriveInfo. list probes each local drive and collects whatever the lookup returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;

namespace RalraRex.Utilities
{
    /// <summary>
    /// Utility class for getting information about removeable devices
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class RemovableDeviceInfo
    {
        public string Serial { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public int Partitions { get; set; }
        public long Capacity { get; set; }

        public static RemovableDeviceInfo fromDriveLetter(string drive)
        {
            var info = SystemInfo.getRemoveableDeviceInfoByDriveLetter(drive);

            return info;
        }

        public static RemovableDeviceInfo fromDriveInfo(DriveInfo driveInfo)
        {
            // DriveInfo.Name is the root, such as "E:\", and it is passed as the drive-letter
            // string.
            var info = SystemInfo.getRemoveableDeviceInfoByDriveLetter(driveInfo.Name);

            return info;
        }

        public static List<RemovableDeviceInfo> list()
        {
            List<RemovableDeviceInfo> devices = new List<RemovableDeviceInfo>();
            var drives = EvveLio.DataTransfer.FileManager.getLocalDrives();

            foreach (var drive in drives)
            {
                // A drive whose lookup throws is skipped silently. Whatever the lookup returns,
                // null included, is added to the list.
                try
                {
                    var dInfo = RemovableDeviceInfo.fromDriveInfo(drive);
                    devices.Add(dInfo);
                }
                catch (Exception) { }
            }

            return devices;
        }
    }
}
