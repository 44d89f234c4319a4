using System;

namespace Morph.Server.BusinessLogic.Exceptions
{
    /// <summary>
    /// The caller is not signed in, or its sign-in failed (answered as 401). With no message, "Unauthorized" is used.
    /// </summary>
    public class UnauthorizedException : Exception
    {
        public UnauthorizedException()
            : base("Unauthorized")
        {
        }

        public UnauthorizedException(string message)
            : base(message)
        {
        }
    }
}
