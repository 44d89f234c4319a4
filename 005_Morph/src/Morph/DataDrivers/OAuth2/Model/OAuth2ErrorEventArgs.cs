/*
 * Immutable event payload pairing a failure's exception with a flag telling handlers whether the
 * operation may be retried.
 */
using System;

namespace Morph.DataDrivers.OAuth2.Model;

public class OAuth2ErrorEventArgs : EventArgs
{
    private readonly bool canRetryOnError;
    private readonly Exception error;

    public OAuth2ErrorEventArgs(bool canRetry, Exception error)
    {
        this.canRetryOnError = canRetry;
        this.error = error;
    }

    public bool CanRetry
    {
        get { return this.canRetryOnError; }
    }

    public Exception Error
    {
        get { return error; }
    }
}
