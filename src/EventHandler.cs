/// <summary>
/// Event delegate with a typed sender.
/// </summary>
public delegate void EventHandler<TSender, TArgs>(TSender sender, TArgs e);
