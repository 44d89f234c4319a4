/*
 * Not-found API error whose message includes the RoleId that was not found.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;

public sealed class RoleNotFound : ApiNotFoundException
{
    public RoleNotFound(RoleId roleId) : base($"A role with id {roleId} does not exist.")
    { }
}
