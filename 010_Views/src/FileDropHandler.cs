/// <summary>
/// Internal void callback signature carrying a sender and LocationEventArgs.
/// </summary>
delegate void FileDropHandler(object sender, LocationEventArgs args);
