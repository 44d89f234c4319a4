/*
 * Reads and replaces a single user's permission configuration through the admin API. A read looks
 * the user up through the query service and returns 404 when no user matches. A write maps the
 * server-wide section of the request into a set-permissions request. It sends that request,
 * together with the caller's initiator context, through the event bus pipe. The response is then
 * built from the configuration that comes back in the result.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.Dto.V1.IdentityManagement.UserPermissionsConfiguration;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.UserPermissions;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
namespace Morph.Server.WebConsole.Controllers.Api.V1;

/// <summary>
/// API controller supporting the management for the user identities
/// </summary>
[AuthorizeAccessRoles(Policy = "AdminAccess")]
[Route("api/v1/identity-management/users/{userId}/user-permissions")]
[ServiceFilter(typeof(RequireInitiatorContextAttribute))]
public class IdentityManagementUserPermissionsApiController : BaseApiController
{
    private readonly ICurrentInitiatorContext _currentContext;
    private readonly IEventBusPipe<IdentityManagementUserPermissionsApiController> _eventBusPipe;
    private readonly IUsersQueryService _usersQueryService;

    public IdentityManagementUserPermissionsApiController(
        ICurrentInitiatorContext currentContext,
        IEventBusPipe<IdentityManagementUserPermissionsApiController> eventBusPipe,
        IUsersQueryService usersQueryService)
    {
        _currentContext = currentContext;
        _eventBusPipe = eventBusPipe;
        _usersQueryService = usersQueryService;
    }


    [HttpGet("")]
    public async Task<IActionResult> GetPermissions(
        [FromRoute(Name = "userId")] string userIdRaw)
    {
        var userId = UserId.FromString(userIdRaw);
        // The lookup returns an optional user; an absent value produces 404 with the parsed id in
        // the message.
        var user = await _usersQueryService.TryFindUserAsync(userId);

        if (user.IsNone())
        {
            return ErrorResponseBuilder.NotFound($"User with id {userId} not found");
        }

        // Only the user's permission configuration is mapped into the response, not the rest of
        // the user record.
        var data = UserPermissionsConfigurationDtoBuilder.ToDto(user.Value.UserPermissionConfiguration);
        return Ok(data);
    }

    [HttpPut("")]
    public async Task<IActionResult> PutPermissions(
        [FromRoute(Name = "userId")] string userIdRaw,
        [FromBody] UserPermissionsConfigurationUpdateRequestDto requestDto,
        CancellationToken cancellationToken)
    {
        // Only the ServerWide part of the body is mapped. This action does not check that the user
        // exists before sending the request.
        var request = new SetUserPermissionsRequest(
            UserId.FromString(userIdRaw),
            UserPermissionsConfigurationDtoBuilder.ToServerWide(requestDto.ServerWide));
        var eventRequest = new SetUserPermissionsAwaitableRequest(_currentContext.InitiatorContext, request, cancellationToken);

        // The response reflects the configuration returned by the bus, not the body that was
        // submitted.
        var result = await _eventBusPipe.AwaitEvent(eventRequest);
        var data = UserPermissionsConfigurationDtoBuilder.ToDto(result.Data.UserPermissionConfiguration);
        return Ok(data);
    }
}
