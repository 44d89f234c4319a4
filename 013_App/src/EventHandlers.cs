/// <summary>
/// Declares nine delegate types, each returning void and taking an object sender plus one specific
/// event-args class, so a handler is matched by its argument type rather than by the delegate's
/// name.
/// </summary>
public delegate void ItemEventHandler(object sender, ErrorWithMessageEventArgs e);

public delegate void DataEventHandler(object sender, CancelObjectDetailsEventArgs e);

public delegate void StateChangedHandler(object sender, SortChangedEventArgs e);

public delegate void RecordEventHandler(object sender, StatusEventArgs e);

public delegate void ActionEventHandler(object sender, TextEventArgs e);

public delegate void ConnectionEventHandler(object sender, ValueChangedEventArgs e);

public delegate void SessionEventHandler(object sender, StateChangeEventArgs e);

public delegate void TaskEventHandler(object sender, ExceptionEventArgs e);

public delegate void NodeEventHandler(object sender, DropTargetEventArgs e);
