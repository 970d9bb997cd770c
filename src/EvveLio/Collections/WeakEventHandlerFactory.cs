/*
 * Keeps strong references to the wrapper handlers it creates, so they can be detached again later.
 * They are grouped in lists keyed by the event source's hash code. AddWeakHandler wraps a
 * delegate, attaches it to the named event and records it. RemoveWeakHandler finds records
 * matching the source, event name and delegate, detaches them and drops them. RemoveAllHandlers
 * detaches and forgets everything, and the finalizer runs it too. Sources with equal hash codes
 * share one list, so removal relies on each wrapper's own Equals check rather than on the key
 * alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace EvveLio.Collections
{
    [ComVisible(false)]
    public class WeakEventHandlerFactory
    {
        /// <summary>
        /// Maps a source's GetHashCode() to every wrapper added for that source, across all event
        /// names and event-args types. A key exists only while its list is non-empty.
        /// </summary>
        private Dictionary<int, List<IWeakEventHandler>> weakAndStrongEventHandlers;



        public WeakEventHandlerFactory()
        {
            weakAndStrongEventHandlers = new Dictionary<int, List<IWeakEventHandler>>();
        }



        /// <summary>
        /// Adds a handler for the specified event and event source.
        /// </summary>
        /// <typeparam name="TEventArgs">The event args type for the event.</typeparam>
        /// <param name="eventSource">The source of the event.</param>
        /// <param name="eventName">The name of the event.</param>
        /// <param name="strongEventHandler">The event handler to create the weak event handler from.</param>
        public void AddWeakHandler<TEventArgs>(
            object eventSource,
            string eventName,
            EventHandler<TEventArgs> strongEventHandler)
            where TEventArgs : EventArgs
        {
            // A new wrapper is made on every call, so adding the same source, event and delegate
            // twice records and attaches two wrappers.
            WeakEventHandlerInternal<TEventArgs> weakHandler = new WeakEventHandlerInternal<TEventArgs>(strongEventHandler);
            // Attaching happens before recording, so if AddHandler throws, nothing is stored.
            weakHandler.AddHandler(eventSource, eventName);
            // The key is only a hash, and two different sources can land in the same list. The
            // lookup below works on the key alone.
            int key = eventSource.GetHashCode();
            if (weakAndStrongEventHandlers.ContainsKey(key))
            {
                (weakAndStrongEventHandlers[key]).Add(weakHandler);
                return;
            }
            List<IWeakEventHandler> newHandlers = new List<IWeakEventHandler>();
            newHandlers.Add(weakHandler);
            weakAndStrongEventHandlers.Add(key, newHandlers);

        }



        /// <summary>
        /// Detaches and forgets every recorded wrapper that matches this source, event name and
        /// delegate. It returns true if at least one was removed and false when the source's key is
        /// unknown or nothing matched.
        /// </summary>
        public bool RemoveWeakHandler<TEventArgs>(
            object eventSource,
            string eventName,
            EventHandler<TEventArgs> strongEventHandler)
            where TEventArgs : EventArgs
        {
            bool anyRemoved = false;
            int key = eventSource.GetHashCode();
            if (weakAndStrongEventHandlers.ContainsKey(key))
            {
                List<IWeakEventHandler> weakHandlers = weakAndStrongEventHandlers[key];
                for(int i = 0; i < weakHandlers.Count; i++)
                {                      
                    // The cast skips wrappers created for another TEventArgs type, even when they
                    // sit in the same list.
                    WeakEventHandlerInternal<TEventArgs> weak = weakHandlers[i] as WeakEventHandlerInternal<TEventArgs>;
                    if (weak != null && weak.Equals(eventSource, eventName, strongEventHandler))
                    {  
                        anyRemoved = true;
                        weak.RemoveHandler();
                        weakHandlers.Remove(weak);
                        // The list has shifted left after the removal, so stepping back makes the
                        // next pass look at the element that moved into slot i. Example: removing
                        // index 1 of three moves the old index 2 to 1, and i returns to 1.
                        i--;
                        if (weakHandlers.Count < 1)
                        {
                            // Dropping the empty list keeps the rule that a key exists only while
                            // it has wrappers. The loop then ends because Count is 0.
                            weakAndStrongEventHandlers.Remove(key);
                        }
                    }
                }
            }
            return anyRemoved;
        }

        /// <summary>
        /// Calls RemoveHandler on every wrapper, then empties the map. After this the factory is
        /// usable again from an empty state.
        /// </summary>
        public void RemoveAllHandlers()
        {
            foreach (List<IWeakEventHandler> weakHandlers in weakAndStrongEventHandlers.Values)
            {
                foreach (IWeakEventHandler handler in weakHandlers)
                {
                    handler.RemoveHandler();
                }
            }
            weakAndStrongEventHandlers.Clear();
        }

        /// <summary>
        /// The finalizer detaches everything still recorded when the factory itself is collected.
        /// </summary>
        ~WeakEventHandlerFactory()
        {
            RemoveAllHandlers();
        }
    }
}
