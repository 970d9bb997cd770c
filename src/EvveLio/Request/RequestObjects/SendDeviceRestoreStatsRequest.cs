/*
 * Request to the "device/restore" endpoint reporting a restore's file count, byte count, start and
 * end times, whether it was full, and the device id; the constructor fills every field.
 */
using System;

namespace EvveLio.Request.RequestObjects
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SendDeviceRestoreStatsRequest : RequestParams<SendDeviceRestoreStatsResponse>
    {
        #region Overrides

        // target API url
        internal override string endPoint
        {
            get { return "device/restore"; }
        }

        public long files { get; set; }

        public long bytes { get; set; }

        /// <summary>
        /// Stored as passed, so each DateTime keeps the Kind the caller gave it.
        /// </summary>
        public DateTime start_time { get; set; }

        public DateTime end_time { get; set; }

        public bool full_restore { get; set; }

        public string device_id { get; set; }

        /// <summary>
        /// Each argument maps one-to-one onto its snake_case property, stored as given.
        /// </summary>
        public SendDeviceRestoreStatsRequest(long filesRestored, long bytesRestored, DateTime startTime, DateTime endTime, bool fullRestore, string deviceId)
        {
            files = filesRestored;
            bytes = bytesRestored;
            start_time = startTime;
            end_time = endTime;
            full_restore = fullRestore;
            device_id = deviceId;
        }

        #endregion
    }
}
