using System;

/// <summary>
/// The accessors of the exception and the application name the constructor sets.
/// </summary>
public sealed partial class ErrorWithMessageEventArgs
{
    public Exception Exception
    {
        get => _exception;
        set => _exception = value;
    }

    public string? Application
    {
        get => _application;
        set => _application = value!;
    }
}
