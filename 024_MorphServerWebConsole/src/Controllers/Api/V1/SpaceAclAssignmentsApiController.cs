/*
 * Serves the role assignments of one space, which the space-context filter resolves from the
 * spaceid route value into the current context. Listing queries the aggregated assignments for
 * that space and maps them to DTOs through a builder that uses the IdP definition resolver.
 * Setting and deleting turn the route id and body into an assignment command. Each command is
 * wrapped with the initiator context and the request's cancellation token and awaited on the event
 * bus pipe. A 204 with no body is returned only after that await completes. Users and groups share
 * the same paths and are told apart by route constraints.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.Dto.V1.IdentityManagement.RolesAssignment;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.SpaceAclAssignments;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;


namespace Morph.Server.WebConsole.Controllers.Api.V1;

[AuthorizeAccessRoles(Policy = AccessPolicies.AdminAccess)]
[Route("api/v1/space/{spaceid}/space-acl/assignments")]
[ServiceFilter(typeof(RequireSpaceContextAttribute))]
public class SpaceAclAssignmentsApiController: BaseApiController
{
    private readonly IAggregatedAssignedRolesQueryService _aggregatedAssignedRolesQueryService;

    private readonly IIdPDefinitionResolver _idPDefinitionResolver;

    private readonly ICurrentContext _currentContext;

    private readonly IEventBusPipe<SpaceAclAssignmentsApiController> _eventBusPipe;

    public SpaceAclAssignmentsApiController(
        IAggregatedAssignedRolesQueryService aggregatedAssignedRolesQueryService,
        IIdPDefinitionResolver idPDefinitionResolver,
        ICurrentContext currentContext,
        IEventBusPipe<SpaceAclAssignmentsApiController> eventBusPipe)
    {
        _aggregatedAssignedRolesQueryService = aggregatedAssignedRolesQueryService;
        _idPDefinitionResolver = idPDefinitionResolver;
        _currentContext = currentContext;
        _eventBusPipe = eventBusPipe;
    }

    [HttpGet]
    public async Task<IActionResult> ListAll()
    {
        // The query is scoped to the space that the filter placed in the current context, not to
        // the raw spaceid string.
        var querySpaceAggregatedRoleAssignmentsResult =
            await _aggregatedAssignedRolesQueryService.QuerySpaceAggregatedRoleAssignments(_currentContext.Space);
        // A builder is created on each call because it needs the IdP definition resolver to render
        // identities.
        var dtoBuilder = new SpaceAclAssignmentsDtoBuilder(_idPDefinitionResolver);
        return Ok(dtoBuilder.ToDto(querySpaceAggregatedRoleAssignmentsResult));
    }

    /// <summary>
    /// The user and group PUT routes share one template, and the usr and ugp constraints decide
    /// which action receives a given id.
    /// </summary>
    [HttpPut("{userId:usr}")]
    public async Task<IActionResult> SetUserRoles(
        [FromRoute(Name = "userId")] string userIdRaw,
        [FromBody] SetRoleAssignmentRequestDto setRoleAssignmentRequestDto,
        CancellationToken cancellationToken)
    {
        var userId = UserId.FromString(userIdRaw);
        // A body with no RoleIds becomes an empty array, so the command is built with zero role
        // ids instead of failing on null. For example, a body of {} gives Array.Empty<RoleId>().
        var roleIds = setRoleAssignmentRequestDto.RoleIds?.Select(RoleId.FromString).ToArray() ?? Array.Empty<RoleId>();
        // The space is identified by name taken from the current context, and the final argument
        // is fixed at false for this endpoint.
        var setRoles = new SetUserRoleAssignment(
            userId,
            roleIds,
            _currentContext.Space.Name,
            false);
        var cmd = new SetUserRoleAssignmentAwaitableCommand(_currentContext.InitiatorContext, setRoles, cancellationToken);
        await _eventBusPipe.AwaitEvent(cmd);
        return NoContent();
    }

    [HttpPut("{groupId:ugp}")]
    public async Task<IActionResult> SetGroupRoles(
        [FromRoute(Name = "groupId")] string groupIdRaw,
        [FromBody] SetRoleAssignmentRequestDto setRoleAssignmentRequestDto,
        CancellationToken cancellationToken)
    {
        var userGroupId = UserGroupId.FromString(groupIdRaw);
        // Uses the same null handling as the user variant, so a missing RoleIds yields zero role
        // ids.
        var roleIds = setRoleAssignmentRequestDto.RoleIds?.Select(RoleId.FromString).ToArray() ?? Array.Empty<RoleId>();
        // Unlike the user assignment, the group assignment takes only the id, the role ids and the
        // space name.
        var setRoles = new SetUserGroupRoleAssignment(
            userGroupId,
            roleIds,
            _currentContext.Space.Name);
        var cmd = new SetUserGroupRoleAssignmentAwaitableCommand(_currentContext.InitiatorContext, setRoles, cancellationToken);
        await _eventBusPipe.AwaitEvent(cmd);
        return NoContent();
    }

    [HttpDelete("{userId:usr}")]
    public async Task<IActionResult> DeleteUserRoles(
        [FromRoute(Name = "userId")] string userIdRaw,
        CancellationToken cancellationToken)
    {
        // As with the PUT routes, the usr and ugp constraints route each DELETE to the user or the
        // group action.
        var userId = UserId.FromString(userIdRaw);

        // Deletion is keyed only by user id and space name, so no body is read.
        var deleteUserAssignment =
            new DeleteUserRoleAssignment(userId, _currentContext.Space.Name);
        var cmd = new DeleteUserRoleAssignmentAwaitableCommand(
            _currentContext.InitiatorContext,
            deleteUserAssignment,
            cancellationToken);

        await _eventBusPipe.AwaitEvent(cmd);
        return NoContent();
    }

    [HttpDelete("{groupId:ugp}")]
    public async Task<IActionResult> DeleteGroupRoles(
        [FromRoute(Name = "groupId")] string groupIdRaw,
        CancellationToken cancellationToken)
    {
        var userGroupId = UserGroupId.FromString(groupIdRaw);

        var deleteGroupAssignment =
            new DeleteUserGroupRoleAssignment(userGroupId, _currentContext.Space.Name);
        var cmd = new DeleteUserGroupRoleAssignmentAwaitableCommand(
            _currentContext.InitiatorContext,
            deleteGroupAssignment,
            cancellationToken);

        await _eventBusPipe.AwaitEvent(cmd);
        return NoContent();
    }
}
