/// <summary>
/// Void callback signature carrying a sender and a SortEventArgs argument.
/// </summary>
public delegate void SortEventHandler(object sender, SortEventArgs args);
