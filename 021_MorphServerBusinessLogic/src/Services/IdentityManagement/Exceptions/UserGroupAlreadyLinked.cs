/*
 * Identity-management error for a user group that is already linked, with a message from the
 * caller.
 */
using Morph.Server.FSLogic.IdentityManagement.Exceptions;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;

public sealed class UserGroupAlreadyLinked : IdentityManagementException
{
    public UserGroupAlreadyLinked(string message) : base(message)
    { }
}
