/// <summary>
/// Public void callback signature carrying a sender and FileDropEventArgs.
/// </summary>
public delegate void FileDropEventHandler(object sender, FileDropEventArgs e);
