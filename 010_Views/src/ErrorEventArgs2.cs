using System;

/// <summary>
/// The error that a control raises through an ErrorEventHandler2 event: the exception and a message that goes with
/// it.
/// </summary>
public sealed class ErrorEventArgs2 : EventArgs
{
    private readonly Exception _exception;
    private readonly string _message;

    public ErrorEventArgs2(Exception exception, string message = null)
    {
        _exception = exception;
        _message = message;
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

/// <summary>
/// Raised with an error to report to the user.
/// </summary>
public delegate void ErrorEventHandler2(object sender, ErrorEventArgs2 e);
