/// <summary>
/// Void callback signature carrying a sender and ValueChangingEventArgs.
/// </summary>
public delegate void NoteChangedEventHandler(object sender, ValueChangingEventArgs e);
