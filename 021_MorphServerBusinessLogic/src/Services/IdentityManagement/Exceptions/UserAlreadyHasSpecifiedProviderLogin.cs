/*
 * Identity-management error for a user who already has the given provider login; the message comes
 * from the caller.
 */
using System.Diagnostics.CodeAnalysis;
using Morph.Server.FSLogic.IdentityManagement.Exceptions;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;

[ExcludeFromCodeCoverage]
public sealed class UserAlreadyHasSpecifiedProviderLogin : IdentityManagementException
{
    public UserAlreadyHasSpecifiedProviderLogin(string message) 
        : base(message)
    { }
}
