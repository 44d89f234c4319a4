using System;
using Morph.Server.Sdk.Exceptions;

namespace Morph.DataDrivers.ExtendedMorphSdk
{
    /// <summary>
    /// A sign-in step that failed; Reason says which one, the server's error is the inner exception.
    /// </summary>
    public sealed class SignInException : MorphClientBaseException
    {
        public enum Kind
        {
            UnableToGetAuthProviders
        }

        public SignInException(Kind reason, Exception innerException)
            : base(innerException?.Message ?? reason.ToString(), innerException)
        {
            Reason = reason;
        }

        public Kind Reason { get; }
    }
}
