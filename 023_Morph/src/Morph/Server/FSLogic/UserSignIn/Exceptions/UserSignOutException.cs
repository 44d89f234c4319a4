using System;

namespace Morph.Server.FSLogic.UserSignIn.Exceptions
{
    /// <summary>A sign-out request that can not be handled (a logout token that is not a valid back-channel logout token).</summary>
    [Serializable]
    public class UserSignOutException : Exception
    {
        public UserSignOutException(string message) : base(message)
        {
        }
    }
}
