/// <summary>
/// Member-less generic interface parameterized by sender and state types.
/// </summary>
public interface INotifyStateChanged<TSender, TState>
{
}
