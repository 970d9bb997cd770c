using System;

namespace RalraRex
{
    /// <summary>
    /// Conversions between dates and Unix timestamps in seconds.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class StackCommon
    {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static double Timestamp(DateTime date)
        {
            // ToUniversalTime treats a date of unspecified kind as local time.
            return (date.ToUniversalTime() - epoch).TotalSeconds;
        }

        public static DateTime Timestamp(long unixSeconds)
        {
            // The result is local time: 0 gives the epoch converted to the local zone.
            return epoch.AddSeconds(unixSeconds).ToLocalTime();
        }
    }
}
