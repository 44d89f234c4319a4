using System;

public sealed partial class StateChangeEventArgs
    : EventArgs
{
    /// <summary>
    /// Arguments start active with an empty name unless set.
    /// </summary>
    private bool _isActive = true;
    private string _name = string.Empty;
    public StateChangeEventArgs() { }
    public StateChangeEventArgs(string Name) => this.Name = Name;
}

internal static class ControllerCallbacks
{
}
