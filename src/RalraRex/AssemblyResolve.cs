/*
 * Resolves a fixed set of assemblies by simple name, loading each from the executing assembly's
 * directory. It picks the 32-bit or 64-bit file by the process's pointer size.
 * GlobalAssemblyResolve matches the AssemblyResolve event signature and fills its map on first
 * use. It returns the loaded assembly, or null for unknown names and failed loads, and logs load
 * errors.
 */
using MellaTix.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace RalraRex
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class AssemblyResolve
    {
        private static Dictionary<string, DllResolveItem> _dlls = new Dictionary<string, DllResolveItem>();
        private static bool _initDone = false;
        private static string basePath = "";

        static void initList()
        {
            if (_initDone)
                return;

            //add all the dlls to be resolved here
            basePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            _dlls["System.Data.SQLite"] = new DllResolveItem("x86\\System.Data.SQLite.dll", "x64\\System.Data.SQLite.dll");
            _dlls["System.Data.SQLite.Linq"] = new DllResolveItem("System.Data.SQLite.Linq.dll", "System.Data.SQLite.Linq.dll");
            _dlls["Crypto"] = new DllResolveItem("Crypto32.dll", "Crypto64.dll");

            _initDone = true;
        }

        public static Assembly GlobalAssemblyResolve(Object sender, ResolveEventArgs args)
        {
            initList();

            try
            {
                // args.Name is a full display name, e.g. "System.Data.SQLite, Version=...,
                // Culture=neutral", so the text before the first comma is the lookup key. Matching
                // is case-sensitive.
                var parts = args.Name.Split(',');
                if (parts.Length > 0 && _dlls.ContainsKey(parts[0]))
                {
                    // A 64-bit process loading System.Data.SQLite gets
                    // basePath\x64\System.Data.SQLite.dll.
                    return Assembly.LoadFile(_dlls[parts[0]].getPath(basePath));
                }
            }
            catch (Exception ex)
            {
                LoggerM.logException(ex, LoggerM.LogFile.CORE);
            }

            return null;
        }

        public static bool Is64Bit
        {
            get
            {
                // IntPtr is 8 bytes in a 64-bit process and 4 in a 32-bit one, so this checks the
                // process, not the operating system.
                return System.Runtime.InteropServices.Marshal.SizeOf(typeof(IntPtr)) == 8;
            }
        }
    }

    class DllResolveItem
    {
        public string path32 { get; set; }
        public string path64 { get; set; }

        public DllResolveItem(string path32, string path64)
        {
            this.path32 = path32;
            this.path64 = path64;
        }

        public string getPath(string basePath)
        {
            if (AssemblyResolve.Is64Bit)
            {
                return Path.Combine(basePath, path64);
            }
            else
            {
                return Path.Combine(basePath, path32);
            }
        }
    }
}
