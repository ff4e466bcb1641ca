using System;

public static class EventHandlerExtensions
{
    /// <summary>
    /// Raises the event when it has handlers (the handler is a copy, so unsubscribing meanwhile is safe).
    /// </summary>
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
