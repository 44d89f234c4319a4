using System;

/// <summary>
/// Event data that carries one text: a connector's error message, the text of the selected item, a column name
/// (the editors raise it with the text and read it back from Value).
/// </summary>
public sealed class ConnectorErrorEventArgs : EventArgs
{
    public ConnectorErrorEventArgs(string value)
    {
        Value = value;
    }

    public string Value { get; }
}

/// <summary>
/// Handles an event that carries one text (a selection, a message, an error).
/// </summary>
public delegate void SelectionChangedHandler(object sender, ConnectorErrorEventArgs e);
