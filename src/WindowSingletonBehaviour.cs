/// <summary>
/// Base for singleton windows: an optional exchange-complete hook and a required back-click
/// handler.
/// </summary>
public abstract class WindowSingletonBehaviour<T> : SingletonBehaviour<T> where T : CachedBehaviour
{
    public virtual void OnExchangeComplete()
    {
    }

    public abstract void OnBackClick();
}
