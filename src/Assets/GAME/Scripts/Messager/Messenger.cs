using System;

/// <summary>
/// Manages anonymous connections between components to avoid hard reference links between objects
/// </summary>
public static class Messenger
{
    // Optimized dictionary (this is allocated in its own class so we can clear it on each scene change fully)
    static System.Collections.Generic.Dictionary<string, Delegate> eventTable = MessengerInternal.eventTable;

    /// <summary>
    /// Register an handler to a specific event message
    /// </summary>
    /// <param name="eventType"></param>
    /// <param name="handler"></param>
    public static void AddListener(string eventType, Callback handler)
    {
        // The indexer read below throws when the key is absent, so the entry must exist after this
        // call.
        MessengerInternal.OnListenerAdding(eventType, handler);
        // This table is shared by every Messenger arity, so an event name must keep a single
        // signature; any other signature makes this cast throw. A null entry casts, and adding to
        // it yields the handler.
        eventTable[eventType] = (Callback)eventTable[eventType] + handler;
    }

    /// <summary>
    /// Remove a specific handler registration for an event message
    /// </summary>
    /// <param name="eventType"></param>
    /// <param name="handler"></param>
    public static void RemoveListener(string eventType, Callback handler)
    {
        MessengerInternal.OnListenerRemoving(eventType, handler);
        // Removing a handler that was never added leaves the delegate unchanged. Removing the last
        // one leaves null.
        eventTable[eventType] = (Callback)eventTable[eventType] - handler;
        MessengerInternal.OnListenerRemoved(eventType);
    }

    /// <summary>
    /// Send an event message in the default message mode to all handler who registered on this message
    /// </summary>
    /// <param name="eventType"></param>
    public static void Broadcast(string eventType)
    {
        Broadcast(eventType, MessengerInternal.DEFAULT_MODE);
    }

    /// <summary>
    /// Send an event message in a specific message mode to all registered handlers
    /// </summary>
    /// <param name="eventType"></param>
    /// <param name="mode"></param>
    public static void Broadcast(string eventType, MessengerMode mode)
    {
        // An unknown event does nothing. A stored null also throws, because "as" yields null.
        // Handlers run synchronously in the order they were added, and a throwing handler stops
        // the rest.
        MessengerInternal.OnBroadcasting(eventType, mode);
		Delegate d;
		if (eventTable.TryGetValue(eventType, out d))
        {
			Callback callback = d as Callback;
			if (callback != null)
            {
				callback();
            }
            else
            {
                throw MessengerInternal.CreateBroadcastSignatureException(eventType);
            }
        }
	}
}
