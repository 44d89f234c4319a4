using System;

namespace Morph.Server.FSLogic.IdentityManagement.Exceptions
{
    /// <summary>
    /// Base of the expected failures of user, group, role and identity provider management (a name
    /// already used, a provider missing ...); the handlers answer them without logging.
    /// </summary>
    [Serializable]
    public class IdentityManagementException : Exception
    {
        public IdentityManagementException(string message)
            : base(message)
        {
        }

        public IdentityManagementException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
