using System;

public sealed partial class ErrorWithMessageEventArgs
    : EventArgs
{
    private Exception _exception;
    private string _application = string.Empty;

    /// <summary>
    /// Application is optional; null is stored as passed.
    /// </summary>
    public ErrorWithMessageEventArgs(Exception Exception, string? Application = null)
    {
        this.Exception = Exception;
        this.Application = Application;
    }
}
