/*
 * Identity-management error whose message names the RoleId of an inherited role that does not
 * exist.
 */
using System.Diagnostics.CodeAnalysis;
using Morph.Server.FSLogic.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;

[ExcludeFromCodeCoverage]
public sealed class InheritedRoleNotFound : IdentityManagementException
{
    public InheritedRoleNotFound(RoleId roleId) : base($"Inherited role with id {roleId} does not exist.")
    { }
}
