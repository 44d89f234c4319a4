/*
 * Not-found API error whose message includes the UserGroupId of the group that was not found.
 */
using System.Diagnostics.CodeAnalysis;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;

[ExcludeFromCodeCoverage]
public sealed class UserGroupNotFound : ApiNotFoundException
{
    public UserGroupNotFound(UserGroupId userGroupId) 
        : base($"A user group with id {userGroupId} does not exist.") { }
}
