/*
 * Keeps a locked list of event handlers in a MarshalByRefObject so other application domains can
 * subscribe across remoting. addHandler ignores a handler that is already present, and
 * removeHandler drops one. fireEvent calls each handler and permanently removes any that throws,
 * so dead subscribers clean themselves out on the next fire. All three methods lock the same list.
 */
using System;
using System.Collections.Generic;
using RalraRex.Utilities;
using System.Runtime.InteropServices;

namespace RalraRex.InterApp.Remoting.Eventing
{
    [Serializable]
    [ComVisible(false)]
    public class SelfCleansingEventHandler<TEventArgs> : MarshalByRefObject where TEventArgs : EventArgs
    {
        /// <summary>
        /// The list is public, so code using it directly bypasses the lock.
        /// </summary>
        public List<EventHandler<TEventArgs>> _delegates = new List<EventHandler<TEventArgs>>();

        public void addHandler(EventHandler<TEventArgs> handler)
        {
            lock (_delegates)
            {

                try
                {
                    // Delegate equality compares target and method, so the same method on the same
                    // object is stored once.
                    if (!_delegates.Contains(handler))
                    {
                        _delegates.Add(handler);
                    }
                }
                catch (Exception e)
                {
                    Logger.logMessage("error adding self cleansing handler", Logger.LogFile.REMOTING);
                    Logger.logException(e, Logger.LogFile.REMOTING);
                }

            }

        }

        public void removeHandler(EventHandler<TEventArgs> handler)
        {
            lock (_delegates)
            {
                try
                {
                    // Removing a handler that is not in the list does nothing.
                    _delegates.Remove(handler);
                }
                catch (Exception e)
                {
                    Logger.logMessage("error removing self cleansing handler", Logger.LogFile.REMOTING);
                    Logger.logException(e, Logger.LogFile.REMOTING);
                }
            }
        }

        public void fireEvent(object sender, TEventArgs args)
        {
            lock (_delegates)
            {
                int count = _delegates.Count;
                // Walking backwards keeps RemoveAt(i) from shifting unvisited entries; with three
                // handlers, removing index 1 leaves index 0 in place.
                for (int i = count - 1; i >= 0; i--)
                {

                    try
                    {

                        // Handlers run synchronously while the lock is held, so other threads' add
                        // and remove calls wait until every handler returns.
                        _delegates[i](sender, args);
                    }
                    catch (Exception e)
                    {
                        Logger.logMessage("target of remote invocation threw an exception, removing delegate", Logger.LogFile.REMOTING);
                        Logger.logException(e, Logger.LogFile.REMOTING);
                        //A problem occured with invoking the delegate
                        //Remove the delegate which caused the problem from the client registration delegates list
                        _delegates.RemoveAt(i);
                    }

                }
            }
        }
    }

}
