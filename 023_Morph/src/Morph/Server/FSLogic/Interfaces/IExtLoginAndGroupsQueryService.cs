using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Users;
using Morph.Server.FSLogic.Models.UsersManagementModels;

#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Service responsibled for finding (deferred) users when they log in with accounts that has not been sync'ed yet (not registered in Morph).
/// </summary>
public interface IExtLoginAndGroupsQueryService
{
    /// <summary>
    /// Finds user and its groups by user identification related to the specified IdP, returns info on members of both internal and external (deferred) groups. External groups memberships are returned in Idp scoope
    /// </summary>
    Task<FindUserAndExtGroupsByObjectIdResult> FindUserAndExtGroupsAsync(FindUserAndExtGroupsByObjectId request, CancellationToken cancellationToken);
    /// <summary>
    /// Finds user and its groups by user identification related to the specified IdP, does not return info on deferred groups
    /// </summary>
    Task<FSharpResult<FSharpOption<UserAccountWithLogin>, Exception>> FindUserAsync(FindUserLoginByObjectId request, CancellationToken cancellationToken);
    /// <summary>
    /// Finds user and its groups by user identification related to deferred user id (does not interact with external providers)
    /// </summary>
    Task<FSharpResult<FSharpOption<UserAccountWithLogin>, Exception>> FindUserByDeferredIdAsync(IdPId idPId, DeferredIdPObjectId deferredObjectId, CancellationToken cancellationToken);
}
