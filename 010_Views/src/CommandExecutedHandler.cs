/// <summary>
/// Void callback signature carrying a sender and NamedValueEventArgs named action.
/// </summary>
public delegate void CommandExecutedHandler(object sender, NamedValueEventArgs action);
