using System;

/// <summary>
/// An error to report to the user: the exception (null when only a message is given) and a message that goes with
/// it.
/// </summary>
public sealed class ErrorEventArgs : EventArgs
{
    private readonly Exception _exception;
    private readonly string _message;

    public ErrorEventArgs(Exception exception, string message = null)
    {
        _exception = exception;
        _message = message;
    }

    public ErrorEventArgs(string message)
        : this(null, message)
    {
    }

    public Exception GetException()
    {
        return _exception;
    }

    public string GetMessage()
    {
        return _message;
    }
}
