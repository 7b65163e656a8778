using System;

/// <summary>
/// Manages anonymous connections between components to avoid hard reference links between objects
/// </summary>
public static class Messenger<T, U>
{
    // Optimized dictionary (this is allocated in its own class so we can clear it on each scene change fully)
    static System.Collections.Generic.Dictionary<string, Delegate> eventTable = MessengerInternal.eventTable;

    /// <summary>
    /// Register an handler to a specific event message
    /// </summary>
    /// <param name="eventType"></param>
    /// <param name="handler"></param>
    public static void AddListener(string eventType, Callback<T, U> handler)
    {
        // The entry must exist after this call, because the indexer read below throws on an absent
        // key.
        MessengerInternal.OnListenerAdding(eventType, handler);
        // The table is shared across all arities and type arguments. An event first registered as
        // another signature makes this cast throw InvalidCastException.
        eventTable[eventType] = (Callback<T, U>)eventTable[eventType] + handler;
    }

    /// <summary>
    /// Remove a specific handler registration for an event message
    /// </summary>
    /// <param name="eventType"></param>
    /// <param name="handler"></param>
    public static void RemoveListener(string eventType, Callback<T, U> handler)
    {
        MessengerInternal.OnListenerRemoving(eventType, handler);
        // Subtracting an absent handler is a no-op. Removing the last one leaves a null entry.
        eventTable[eventType] = (Callback<T, U>)eventTable[eventType] - handler;
        MessengerInternal.OnListenerRemoved(eventType);
    }

    /// <summary>
    /// Send an event message in the default message mode to all handler who registered on this message
    /// </summary>
    /// <param name="eventType"></param>
    /// <param name="arg1"></param>
    /// <param name="arg2"></param>
    public static void Broadcast(string eventType, T arg1, U arg2)
    {
        Broadcast(eventType, arg1, arg2, MessengerInternal.DEFAULT_MODE);
    }

    /// <summary>
    /// Send an event message in a specific message mode to all registered handlers
    /// </summary>
    /// <param name="eventType"></param>
    /// <param name="arg1"></param>
    /// <param name="arg2"></param>
    /// <param name="mode"></param>
    public static void Broadcast(string eventType, T arg1, U arg2, MessengerMode mode)
    {
        MessengerInternal.OnBroadcasting(eventType, mode);
        Delegate d;
        // Events with no entry are ignored. A mismatched signature, or a null left by removals,
        // reaches the throw. Handlers run synchronously in registration order, and one that throws
        // stops those after it.
        if (eventTable.TryGetValue(eventType, out d))
        {
            Callback<T, U> callback = d as Callback<T, U>;

            if (callback != null)
            {
                callback(arg1, arg2);
            }
            else
            {
                throw MessengerInternal.CreateBroadcastSignatureException(eventType);
            }
        }
    }
}
