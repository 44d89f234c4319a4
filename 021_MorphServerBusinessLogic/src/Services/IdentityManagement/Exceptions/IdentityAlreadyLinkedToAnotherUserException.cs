/*
 * Identity-management exception that holds only a caller-supplied message, passed unchanged to the
 * base exception, and adds no data of its own.
 */
using Morph.Server.FSLogic.IdentityManagement.Exceptions;
using System.Security.Principal;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions
{
    public sealed class IdentityAlreadyLinkedToAnotherUserException : IdentityManagementException
    {
        public IdentityAlreadyLinkedToAnotherUserException(string message) : base(message)
        {
            
        }
    }
}
