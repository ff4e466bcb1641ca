public interface INotifyStateChanged<TSender, TState>
{
    TState State { get; }

    event EventHandler<TSender, StateChangedEventArgs<TState>> StateChanged;
}
