/*
 * Not-found API error whose message includes the UserId of the account that was not found.
 */
using System.Diagnostics.CodeAnalysis;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;

[ExcludeFromCodeCoverage]
public sealed class UserAccountNotFound : ApiNotFoundException
{
    public UserAccountNotFound(UserId userId) : base($"A user with id {userId} does not exist.")
    { }
}
