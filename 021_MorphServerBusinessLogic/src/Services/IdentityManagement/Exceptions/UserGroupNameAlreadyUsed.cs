/*
 * Identity-management error for a user group name that is already taken, with a message from the
 * caller.
 */
using Morph.Server.FSLogic.IdentityManagement.Exceptions;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;

public sealed class UserGroupNameAlreadyUsed : IdentityManagementException
{
    public UserGroupNameAlreadyUsed(string message) : base(message)
    { }
}
