/*
 * Keeps a local repair executable in step with a published copy and launches it on a background
 * thread. RunRepairAsync starts at most one worker at a time. The worker compares the MD5 of the
 * local executable with the published hash text, downloads and unpacks a fresh zip over the
 * application folder when they differ, and starts the executable with a type argument. The
 * last-repair time stamp setting is written only when the process was started. Each helper reports
 * failure by returning false or empty text instead of throwing.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;
using Alphaleonis.Win32.Filesystem;
using Ionic.Zip;

using RalraRex;

using RalraRex.Utilities;
using EvveLio.DataTransfer;

namespace CyteRix.RepairTool {
    [ComVisible(false)]
    public class RepairToolDownloader {

        /// <summary>
        /// Shared by all callers; a live thread here means a repair is still running, and new
        /// requests are dropped.
        /// </summary>
        static Thread repairThread;

/// --------------------[ I M P L E M E N T A T I O N ]------------------------

        const string RTOOL_LOCATION = "http://cdn.updates.example/wrtool.zip";
        /// <summary>
        /// After leading backslashes are trimmed, only the first 32 characters of the downloaded
        /// text are compared with the local MD5.
        /// </summary>
        const string RTOOL_HASH_LOCATION = "http://cdn.updates.example/wrtool.exe.hash";

        public static void RunRepairAsync(string repairType, int timeStamp) {
            try {
                if (repairThread != null && repairThread.IsAlive) { return; }

                repairThread = new Thread(RunRepair);
                repairThread.IsBackground = true;
                repairThread.Name = "RToolThread";
                repairThread.Priority = ThreadPriority.Lowest;
                repairThread.Start(new RepairThreadStartParams { repairType = repairType, timeStamp = timeStamp });

            } catch (Exception) { }
        }

        private static void RunRepair(object o) {
            RepairThreadStartParams args = ((RepairThreadStartParams)o);
            if (runRepairTool("/T:" + args.repairType)) {
                // Records the caller's time stamp once the process has started, not when the
                // repair has finished.
                Settings.SetValue(Settings.SettingKey.LastRepairTimeStamp, args.timeStamp.ToString());
            }
        }


    /// Checks Current RepairTool against expected hash. Replaces invalid file with working copy.
    /// Runs RepairTool Process. Returns True on Successful Process Lauch.
    /// Any Arguments to pass to RepairTool.exe
        private static bool runRepairTool(params string[] Args) {

            try {

                bool repairToolUpdated = false;

                string localRepairToolHash = getCurrentRepairToolHash();
                string externalRepairToolHash = getRepairToolHash();

                // If the local file is missing and the hash download fails, both hashes are empty
                // and equal, so nothing is downloaded, and the later Start fails and returns
                // false.
                if (localRepairToolHash != externalRepairToolHash) {

                    //  DownloadNewRepairTool if hash mis-match
                    repairToolUpdated = downloadRepairTool(externalRepairToolHash);

                } else {
                    repairToolUpdated = true;
                }

                if (repairToolUpdated) {
                    // Disposing the Process object releases only its handle; the started tool
                    // keeps running, and this method does not wait for it.
                    using (Process repairTool = new Process {
                        StartInfo = { FileName = SystemInfo.getAppPath() + "\\RTool.exe", Arguments = string.Join(" ", Args) }
                    }) {
                        return repairTool.Start();
                    }

                }

            } catch (Exception) { }

            return false;
        }


        private static string getRepairToolHash() {
            try {

                using (WebClient webClient = new WebClient()) {
                    webClient.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                    // A null proxy sends the request out directly, bypassing the system proxy.
                    webClient.Proxy = null;
                    return webClient.DownloadString(RTOOL_HASH_LOCATION).TrimStart(new [] {'\\'}).Substring(0,32);
                }
            
        
            } catch (Exception) { }
        
            return "";
        }

        private static string getCurrentRepairToolHash() {
            try {

                if (File.Exists(SystemInfo.getAppPath() + "\\RTool.exe")) {
                    return FileManager.getMD5FromFile(SystemInfo.getAppPath() + "\\RTool.exe", new VSS.StandardFile());
                }
            
            } catch (Exception) { }
        
            return "";
        }

        private static bool downloadRepairTool(string hashToMatch) {

            try {

                using (WebClient webClient = new WebClient()) {

                webClient.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                webClient.Proxy = null;

                    try {

                        string rToolPath = SystemInfo.getRepairToolPath();

                        if (!Directory.Exists(rToolPath)) {
                            Directory.CreateDirectory(rToolPath);
                        }
            
                        string rToolZipPath = rToolPath + "\\RTool.zip";
                        string rToolOutput = SystemInfo.getAppPath() + "\\RTool.exe";

                        webClient.DownloadFile(RTOOL_LOCATION, rToolZipPath);

                        // Every entry of the zip is extracted into the application folder,
                        // replacing existing files; success then depends only on the rehashed
                        // executable matching the expected hash.
                        using (ZipFile webClientFile = new ZipFile(rToolZipPath)) {
                            webClientFile.ExtractAll(SystemInfo.getAppPath(), ExtractExistingFileAction.OverwriteSilently);
                        }
                        
                        string localRepairToolHash = FileManager.getMD5FromFile(rToolOutput, new VSS.StandardFile());

                        if (localRepairToolHash == hashToMatch) return true;
                    
                    } catch (Exception) { }

                    return false;

                }

            } catch (Exception) { return false; }
        }

    }
}
