/*
 * Builds a machine identifier from the first processor's ID and a drive's volume serial number,
 * both read through WMI. Failures return a fixed constant for the processor or an empty serial,
 * and no exception reaches the caller.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using RalraRex.Database;
using RalraRex.Utilities;

namespace RalraRex
{
    [ComVisible(false)]
    public class Hardware
    {
        public string CPUID()
        {
            try
            {
                String cpu;
                // The same constant is both the "not yet read" marker and the fallback result. The
                // loop therefore stores only the first processor's ID and then breaks, whether the
                // read succeeds or fails.
                cpu = cpu = "1234567891234567";
                System.Management.ManagementClass managClass = new System.Management.ManagementClass("win32_processor");
                System.Management.ManagementObjectCollection managCollec = managClass.GetInstances();

                foreach (System.Management.ManagementObject managObj in managCollec)
                {
                    if (cpu == "1234567891234567")
                    {
                        try
                        {
                            cpu = managObj.Properties["processorID"].Value.ToString();
                            break;
                        }
                        catch(Exception e) { break; }
                    }
                }
                managCollec.Dispose();
                managClass.Dispose();
                return cpu;
            }
            catch (Exception e)
            {
                return "1234567891234567";
            }
        }

        public string VolumeSerial(string drive)
        {
            try
            {
                // The drive letter is placed into the WMI object path; "C" becomes
                // win32_logicaldisk.deviceid="C:".
                System.Management.ManagementObject disk = new System.Management.ManagementObject("win32_logicaldisk.deviceid=\"" + drive + ":\"");
                disk.Get();
                string volumeSerial = disk["VolumeSerialNumber"].ToString();
                disk.Dispose();
                return volumeSerial;
            }
            catch (Exception e)
            {
                Logger.logException(e, Logger.LogFile.CORE);
                return "";
            }
        }

        public string getUniqueID()
        {
            return getUniqueID("");
        }

        public string getUniqueID(string drive="")
        {
            if (string.IsNullOrEmpty(drive))
            {
                try { drive = Environment.ExpandEnvironmentVariables("%SystemDrive%"); }
                catch (Exception ex) { return ""; }
            }
            // A value such as "C:" is cut to its letter "C", because VolumeSerial appends the
            // colon itself.
            if (drive.IndexOf(":") == 1)
            {
                char d = drive[0];
                drive = d.ToString();
            }
            var volumeserial = VolumeSerial(drive);
            var cpuid = CPUID();
            // For a processor ID ABCDEFGHIJKLMNOP this gives NOPBCDE-serial-EFGH. The parts are
            // the characters from index 13 to the end, four characters from index 1, and four from
            // index 4.
            var ss = cpuid.Substring(13) + cpuid.Substring(1, 4) + "-" + volumeserial + "-" + cpuid.Substring(4, 4);

            return ss;
        }
    }
}
