using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace CyteRix.Win32
{
    [ComVisible(false)]
    public static class SIDConvert
    {
        /// <summary>
        /// The localized account name of the Everyone group (the world SID); "Everyone" where the
        /// system cannot translate it.
        /// </summary>
        public static string getGlobalizedEveryoneGroup()
        {
            try
            {
                return new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)).Value;
            }
            catch (Exception)
            {
                return "Everyone";
            }
        }
    }
}
