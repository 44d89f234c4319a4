/*
 * Returns the dependency tree between space role permissions to admin callers. The constructor
 * keeps the current initiator context and an event bus pipe in fields. The single GET action takes
 * the tree from SpaceRolePermissionsDependencyResolver through a static call that gets neither the
 * space nor the injected context. Its result therefore does not depend on the spaceid in the
 * route. RolePermissionDependenciesDtoBuilder turns the tree into the response body.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;
using Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.RolePermissionDependencies;
using Morph.Server.FSLogic.Models.UserPermissions;


namespace Morph.Server.WebConsole.Controllers.Api.V1;

[AuthorizeAccessRoles(Policy = AccessPolicies.AdminAccess)]
[Route("api/v1/space/{spaceid}/space-acl/permissions-deps")]
[ServiceFilter(typeof(RequireInitiatorContextAttribute))]
public class SpaceAclPermissionDependenciesApiController : BaseApiController
{
    private readonly ICurrentInitiatorContext _currentContext;

    private readonly IEventBusPipe<SpaceAclPermissionDependenciesApiController> _eventBusPipe;

    public SpaceAclPermissionDependenciesApiController(
        ICurrentInitiatorContext currentContext,
        IEventBusPipe<SpaceAclPermissionDependenciesApiController> eventBusPipe)
    {
        _currentContext = currentContext;
        _eventBusPipe = eventBusPipe;
    }

    [HttpGet]
    public IActionResult GetPermissionDependencies()
    {
        var perms = SpaceRolePermissionsDependencyResolver.GetDependencyTree();
        var dto = RolePermissionDependenciesDtoBuilder.ToDto(perms);
        return Ok(dto);
    }
}
