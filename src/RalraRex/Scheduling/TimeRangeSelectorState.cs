/*
 * Stores an enabled flag with a start and end time of day, and converts them to and from a
 * "start|end|flag" string.
 */
using System;

namespace RalraRex.Scheduling
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class TimeRangeSelectorState
    {
        public bool enabled
        {
            get;
            set;
        }

        public TimeSpan startTime
        {
            get;
            set;
        }

        public TimeSpan endTime
        {
            get;
            set;
        }
        

        public TimeRangeSelectorState(bool enabled, TimeSpan start, TimeSpan end)
        {
            this.enabled = enabled;
            this.startTime = start;
            this.endTime = end;
        }

        /// <summary>
        /// Parses the form written by getStateString; for example, "08:00:00|17:30:00|1" gives a
        /// start of 8 h, an end of 17.5 h and enabled true. A null string throws at Split.
        /// </summary>
        public TimeRangeSelectorState(String stateStr)
        {
            String[] parts = stateStr.Split('|');

            // With fewer than three parts the object keeps its defaults: both times zero and
            // enabled false. Any parts after the third are ignored.
            if (parts.Length < 3)
            {
                return;
            }

            TimeSpan value;

            // A time that fails to parse leaves its field at zero and does not stop parsing of the
            // other fields.
            if (TimeSpan.TryParse(parts[0].Trim(), out value))
            {
                this.startTime = value;
            }

            if (TimeSpan.TryParse(parts[1].Trim(), out value))
            {
                this.endTime = value;
            }

            try
            {
                // Only the exact text "1" enables the range; there is no Trim here, so " 1" gives
                // false.
                this.enabled = (parts[2] == "1");
            }
            catch (Exception e)
            {
                this.enabled = false;
            }
        }

        public String getStateString()
        {
            // TimeSpan.ToString uses the hh:mm:ss form, which TimeSpan.TryParse reads back in the
            // string constructor.
            return this.startTime.ToString() + "|" + this.endTime.ToString() + "|" + (this.enabled ? "1" : "0");
        }
    }
}
