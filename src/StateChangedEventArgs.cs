/*
 * Carries a changed state of any type T to event handlers.
 */
using System;

public class StateChangedEventArgs<T> : EventArgs
{
    public StateChangedEventArgs(T state)
    {
        State = state;
    }

    public T State { get; set; }
}
