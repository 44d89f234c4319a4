/*
 * Identity-management error for a role name that is already taken; the caller supplies the
 * message.
 */
using Morph.Server.FSLogic.IdentityManagement.Exceptions;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;

public sealed class RoleNameAlreadyUsed : IdentityManagementException
{
    public RoleNameAlreadyUsed(string message) : base(message)
    { }
}
