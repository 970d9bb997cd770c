using System;
using System.Collections.Generic;

namespace RalraRex.Scheduling
{
    /// <summary>
    /// Reads the state strings the schedule selectors write with getStateString.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class AdvancedBackupScheduling
    {
        /// <summary>
        /// "1,0,...|..." gives one list per week row ("|") with one state per day (","); a cell
        /// that is not "1" reads as unchecked, and an empty string gives no rows.
        /// </summary>
        public static List<List<bool>> getWeekDayStates(string state)
        {
            List<List<bool>> rows = new List<List<bool>>();
            if (String.IsNullOrEmpty(state))
            {
                return rows;
            }
            foreach (string row in state.Split('|'))
            {
                List<bool> cells = new List<bool>();
                foreach (string cell in row.Split(','))
                {
                    cells.Add(cell.Trim() == "1");
                }
                rows.Add(cells);
            }
            return rows;
        }

        /// <summary>
        /// "d1,...,d31|l=0/1" gives the day states in order and the last-day flag.
        /// </summary>
        public static MonthDayStateList getMonthDayStates(string state)
        {
            MonthDayStateList list = new MonthDayStateList();
            if (String.IsNullOrEmpty(state))
            {
                return list;
            }
            string[] parts = state.Split('|');
            if (parts[0].Length > 0)
            {
                foreach (string day in parts[0].Split(','))
                {
                    list.Add(day.Trim() == "1");
                }
            }
            if (parts.Length > 1)
            {
                list.lastDayChecked = parts[1].Trim() == "l=1";
            }
            return list;
        }
    }

    /// <summary>
    /// The day-of-month states (day 1 at index 0) and whether the last day of the month is checked.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class MonthDayStateList : List<bool>
    {
        public bool lastDayChecked { get; set; }
    }
}
