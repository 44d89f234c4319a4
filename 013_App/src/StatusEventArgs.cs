/*
 * Event arguments that carry a status message, empty by default, and a handled flag.
 */
using System;

public sealed partial class StatusEventArgs : EventArgs
{
    private bool m_handled;
    private string m_message = string.Empty;

    public StatusEventArgs()
    {
    }

    public StatusEventArgs(string message)
    {
        SetMessage(message);
    }
}
