/*
 * Declares an admin-only controller under the space's effective-permissions route, and it requires
 * the initiator-context filter. The constructor stores the current initiator context and an event
 * bus pipe typed for SpaceAclPermissionDependenciesApiController. The class declares no action
 * methods.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;


namespace Morph.Server.WebConsole.Controllers.Api.V1;

[AuthorizeAccessRoles(Policy = AccessPolicies.AdminAccess)]
[Route("api/v1/space/{spaceid}/space-acl/effective-permissions")]
[ServiceFilter(typeof(RequireInitiatorContextAttribute))]
public class SpaceAclEffectiveApiController: BaseApiController
{
    private readonly ICurrentInitiatorContext _currentContext;

    private readonly IEventBusPipe<SpaceAclPermissionDependenciesApiController> _eventBusPipe;

    public SpaceAclEffectiveApiController(
        ICurrentInitiatorContext currentContext,
        IEventBusPipe<SpaceAclPermissionDependenciesApiController> eventBusPipe)
    {
        _currentContext = currentContext;
        _eventBusPipe = eventBusPipe;
    }
}
