using System;

namespace Morph.Server.FSLogic
{
    /// <summary>
    /// Base of the exceptions that tell an initiator was refused an operation.
    /// </summary>
    [Serializable]
    public class AuthorizationException : Exception
    {
        public AuthorizationException(string message)
            : base(message)
        {
        }
    }
}
