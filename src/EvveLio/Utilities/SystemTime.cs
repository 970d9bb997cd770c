/*
 * Sets the Windows clock from a DateTime by converting it to UTC, filling a SYSTEMTIME and calling
 * kernel32's SetSystemTime. Conversion errors are swallowed, and the native return value is not
 * checked.
 */
using System;
using System.Security.Permissions;
using System.Management;
using System.Runtime.InteropServices;

namespace EvveLio.Utilities
{
    /// <summary>
    /// Provides access to system time functions.
    /// </summary>
    [ComVisible(false)]
    public static class SystemTime
    {
        /// <summary>
        /// The native function takes UTC values and returns nonzero on success.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint SetSystemTime(ref SYSTEMTIME lpSystemTime);

        /// <summary>
        /// Sets the system date
        /// </summary>
        /// <param name="newTime">New date</param>
        public static void SetSystemTime(DateTime newTime)
        {
            // Local and Unspecified values are shifted to UTC here; values already marked Utc stay
            // as they are.
            newTime = newTime.ToUniversalTime();
            try
            {
                SYSTEMTIME st = new SYSTEMTIME();
                st.Day = Convert.ToInt16(newTime.Day);
                st.Month = Convert.ToInt16(newTime.Month);
                st.Year = Convert.ToInt16(newTime.Year);
                st.Hour = (short)newTime.Hour;
                st.Minute = (short)newTime.Minute;
                st.Milliseconds = (short)newTime.Millisecond;
                st.Second = (short)newTime.Second;

                // The native result is discarded, so a refused change is not reported to the
                // caller.
                SetSystemTime(ref st);
            }
            catch (Exception) {}
        }
    }
}
