/*
 * Identity-management error for an email address that is already in use, with a message from the
 * caller.
 */
using Morph.Server.FSLogic.IdentityManagement.Exceptions;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;

public sealed class UserEmailAlreadyUsedException : IdentityManagementException
{
    public UserEmailAlreadyUsedException(string message) : base(message)
    { }
}
