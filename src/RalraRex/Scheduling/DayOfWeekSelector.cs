/*
 * Declares the ChangesMade event for the day-and-week selector control.
 */
using System;
using System.Windows.Forms;

namespace RalraRex.Scheduling {
    partial class DayOfWeekSelector {
        #region Event Handling
        public event EventHandler ChangesMade;
        #endregion
    }
}
