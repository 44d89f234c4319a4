using System;

namespace Morph.Server.Sdk.Exceptions
{
    /// <summary>
    /// Base of every error the server client raises, so that callers can catch them in one place.
    /// </summary>
    public abstract class MorphClientBaseException : Exception
    {
        protected MorphClientBaseException(string message)
            : base(message)
        {
        }

        protected MorphClientBaseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
