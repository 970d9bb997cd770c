// A stand-in for the Windows share logon helper (netapi32 NetUseAdd/NetUseDel) that the program
// uses on Windows. Here no share logon exists: NetUseWithCredentials checks that the share path
// is reachable as a folder (a share mounted on this machine) and remembers it.
using System;
using System.IO;

namespace CyteRix.NetworkAccess
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class UNCAccessWithCredentials : IDisposable
    {
        private string uncPath;

        public bool NetUseWithCredentials(string unc, string user, string domain, string password)
        {
            uncPath = null;
            try
            {
                if (!String.IsNullOrEmpty(unc) && Directory.Exists(unc))
                {
                    uncPath = unc;
                }
            }
            catch (Exception) { }
            return uncPath != null;
        }

        /// <summary>
        /// Forgets the share; true when one was in use.
        /// </summary>
        public bool NetUseDelete()
        {
            bool wasInUse = uncPath != null;
            uncPath = null;
            return wasInUse;
        }

        public void Dispose()
        {
            NetUseDelete();
        }
    }
}
