/// <summary>
/// Void callback signature carrying a sender and a MessageEventArgs argument.
/// </summary>
public delegate void CommandIsToggledHandler(object sender, MessageEventArgs args);
