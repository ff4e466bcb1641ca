/*
 * Invoke helpers for the plain and the generic event delegate: each checks for null first, so
 * raising an event with no subscribers does nothing.
 */
using System;

public static class EventHandlerExtensions
{
    public static void InvokeThreadSafe(this EventHandler handler, object sender, EventArgs e)
    {
        if (handler != null)
        {
            handler(sender, e);
        }
    }

    public static void InvokeThreadSafe<TSender, TArgs>(this EventHandler<TSender, TArgs> handler, TSender sender, TArgs e)
    {
        if (handler != null)
        {
            handler(sender, e);
        }
    }
}
