/// <summary>
/// Generic event delegate typed by sender and argument, invoked through EventHandlerExtensions.
/// </summary>
public delegate void EventHandler<TSender, TArgs>(TSender sender, TArgs e);
