/// <summary>
/// Void callback signature carrying a sender and a MessageEventArgs2 argument.
/// </summary>
public delegate void CommandIsVisibleHandler(object sender, MessageEventArgs2 args);
