/*
 * Event data carrying one property name, marked serializable so a formatter such as the binary one
 * can copy it by value.
 */
using System;
using System.Runtime.InteropServices;

namespace RalraRex.InterApp.Remoting
{
    [Serializable]
    [ComVisible(false)]
    public class PropertyChangedEventArgs : EventArgs
    {
        public string PropertyName { get; set; }

        public PropertyChangedEventArgs(string propertyName)
        {
            this.PropertyName = propertyName;
        }
    }
}
