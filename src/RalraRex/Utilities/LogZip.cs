/*
 * Zips the whole log directory into one .Zip file with DotNetZip, either on the Desktop or in the
 * resource directory under a timestamped name. ZipLogFiles returns the output path, or an empty
 * string on failure. sendLogs first generates a debug log, then zips to the resource directory and
 * uploads through LogUploader, passing the bucket and keys from the request message.
 */
using System;
using Ionic.Zip;
using RalraRex.Push;
using EvveLio.DataTransfer;
using RalraRex.Controls;

namespace RalraRex.Utilities
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class LogZip
    {
        public static string ZipLogFilesToDesktop(string brandName)
        {
            // The name is LOGS_, then the brand, then the day-month-year and hour_minute stamp
            // with no separator, then .Zip.
            string resultPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\LOGS_"+ brandName + DateTime.Now.ToString("ddMMyyyy_hh_mm") + ".Zip";
            return ZipLogFiles(resultPath);
        }

        public static string ZipLogFiles(string outputFile)
        {
            try
            {
                // Any failure is swallowed and an empty string is returned, which callers test
                // with IsNullOrEmpty.
                using (ZipFile zip = new ZipFile(outputFile))
                {
                    zip.AddDirectory(SystemInfo.getLogDir());
                    zip.Save();
                }
                return outputFile;
            }
            catch (Exception) { }
            return "";
        }

        public static string ZipLogFilesToTempFolder()
        {
            string directoryName = SystemInfo.getResourceDir().TrimEnd('\\');
            string fileName = "\\autoLog_";
            string outputFile = directoryName + fileName + DateTime.Now.ToString("ddMMyyyy_hh_mm") + ".Zip";

            return ZipLogFiles(outputFile);
        }

        public static bool sendLogs(LogRequestMessage logRequestMessage)
        {
            try
            {
                // A failure while generating the debug log is logged and does not stop the zip and
                // upload.
                Logger.generateDebugLog();
            }
            catch (Exception e){Logger.logException(e, Logger.LogFile.DEBUG_INFO);}

            try
            {
                string machine_id = Settings.GetSetting(Settings.SettingKey.ComputerSourceID).value;
                string user_id = Settings.GetSetting(Settings.SettingKey.UserID).value;

                string logFile = LogZip.ZipLogFilesToTempFolder();
                if (!string.IsNullOrEmpty(logFile))
                {
                    // Returns true once the upload call returns without throwing; any exception
                    // here gives false.
                    LogUploader.uploadLogsToS3(logFile, logRequestMessage.log_bucket, user_id, machine_id, logRequestMessage.aws_key_id, logRequestMessage.aws_secret_key);
                    return true;
                }
            }
            catch (Exception) { }
            return false;
        }
    }
}
