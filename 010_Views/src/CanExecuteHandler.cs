/// <summary>
/// Void callback signature carrying a sender and a StatusEventArgs argument.
/// </summary>
public delegate void CanExecuteHandler(object sender, StatusEventArgs args);
