/*
 * Two identity-management errors that carry a message supplied by the caller: one raised as an API
 * forbidden error for missing user-modify permissions, and one for a bad role name.
 */
using System.Diagnostics.CodeAnalysis;
using Morph.Server.FSLogic.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Models.Exceptions;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;

[ExcludeFromCodeCoverage]
public sealed class InsufficientUserModifyPermissions : ApiForbiddenException
{
    public InsufficientUserModifyPermissions(string message) : base(message) { }
}

[ExcludeFromCodeCoverage]
public sealed class WrongRoleNameValue : IdentityManagementException
{
    public WrongRoleNameValue(string message) : base(message)
    {
        
    }
}
