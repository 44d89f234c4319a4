/// <summary>
/// Void callback signature carrying a sender and an ExceptionEventArgs argument.
/// </summary>
public delegate void ErrorOccurredHandler(object sender, ExceptionEventArgs args);
