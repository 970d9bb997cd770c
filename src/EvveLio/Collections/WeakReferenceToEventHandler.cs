using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace EvveLio.Collections
{
	/// <summary>
	/// Weak reference to an event handler that can be removed from the event 
	/// as the WeakReference holds the target to the event handler and the 
	/// event could use the event handler as event target represented
	/// using an intermediate event handler with the former called
	/// internally.
	/// </summary>
	[ComVisibleAttribute(false)]
	public class WeakReferenceToEventHandler<TEventArgs> : WeakReference
		where TEventArgs : EventArgs
	{
		private WeakReference weakReferenceToEventSource;
		private string eventName;

		public WeakReferenceToEventHandler(EventHandler<TEventArgs> eventHandler) : base(eventHandler)
		{
		}

		/// <summary>
		/// Subscribed to the event in place of the real handler; once the weakly held handler has
		/// been collected, the next raise unsubscribes this instance.
		/// </summary>
		public void IntermediateEventHandler(object sender, TEventArgs e)
		{
			EventHandler<TEventArgs> eventHandler = EventHandler;
			if (eventHandler != null) {
				eventHandler(sender, e);
			}
			else {
				RemoveHandler();
			}
		}

		public void AddHandler(object eventSource, string eventName)
		{
			this.eventName = eventName;
			weakReferenceToEventSource = new WeakReference(eventSource);
			EventInfo eventInfo = eventSource.GetType().GetEvent(eventName);
			// The event is looked up by name through reflection; an unknown name gives a null
			// EventInfo and this line throws.
			eventInfo.AddEventHandler(eventSource, new EventHandler<TEventArgs>(IntermediateEventHandler));
		}

		/// <summary>
		/// Removes the intermediate event handler from the event source.
		/// </summary>
		public void RemoveHandler()
		{
			// Nothing to remove when AddHandler was never called.
			if (weakReferenceToEventSource == null) return;
			object eventSource = weakReferenceToEventSource.Target;
			if (eventSource != null) {
				EventInfo eventInfo = eventSource.GetType().GetEvent(eventName);
				// Removal succeeds because a delegate built from the same instance method on the
				// same object compares equal to the one added.
				eventInfo.RemoveEventHandler(eventSource, new EventHandler<TEventArgs>(IntermediateEventHandler));
			}
		}

		public EventHandler<TEventArgs> EventHandler
		{
			// Null once the handler has been collected, or when the held target is not an
			// EventHandler of TEventArgs.
			get { return Target as EventHandler<TEventArgs>; }
		}

		public object EventSource
		{
			get { return weakReferenceToEventSource != null ? weakReferenceToEventSource.Target : null; }
		}

		public string EventName
		{
			get { return eventName; }
		}
	}
}
