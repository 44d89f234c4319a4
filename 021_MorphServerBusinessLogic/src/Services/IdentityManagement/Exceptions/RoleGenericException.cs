/*
 * General role error that passes its message to IdentityManagementException.
 */
using Morph.Server.FSLogic.IdentityManagement.Exceptions;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;

public sealed class RoleGenericException : IdentityManagementException
{
    public RoleGenericException(string message) : base(message)
    { }
}
