/// <summary>
/// Void callback signature carrying a sender and an ExceptionEventArgs2 argument.
/// </summary>
public delegate void ErrorEventHandler(object sender, ExceptionEventArgs2 args);
