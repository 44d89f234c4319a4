/*
 * Event data holding one exception, set by the constructor and replaceable through SetException.
 */
using System;

public sealed class ExceptionEventArgs : EventArgs
{
    private Exception exception;

    public ExceptionEventArgs(Exception ex)
    {
        SetException(ex);
    }

    public Exception GetException()
    {
        return exception;
    }

    public void SetException(Exception b)
    {
        exception = b;
    }
}
