/*
 * Declares a generic delegate shape taking an event source and an EventHandler<TEventArgs>,
 * returning nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace EvveLio.Collections
{    
    [ComVisible(false)]
    public delegate void EventRemover<TEventArgs>(object eventSource, EventHandler<TEventArgs> eventListener) where TEventArgs : EventArgs;
}
