/*
 * Event data that carries one DateTime, which is set once in the constructor and exposed read-only
 * through SelectedDate.
 */
using System;
using System.Runtime.InteropServices;

namespace ElnoRa
{
    [ComVisible(false)]
    public class SelectedDateChangedEventArgs : EventArgs
    {
        private DateTime pSelectedDate;
        public SelectedDateChangedEventArgs(DateTime dateSelected)
        { pSelectedDate = dateSelected; }
        public DateTime SelectedDate { get { return pSelectedDate; } }
    }
}
