/*
 * Event arguments that carry a single exception to event handlers.
 */
using System;

public sealed partial class ExceptionEventArgs
    : EventArgs
{
    private Exception _exception;

    public ExceptionEventArgs(Exception Exception)
        => this.Exception = Exception;
}
