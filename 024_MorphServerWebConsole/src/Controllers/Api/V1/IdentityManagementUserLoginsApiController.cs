/*
 * Serves the admin API for listing, adding and deleting a user's logins with external identity
 * providers. Reads go straight to the users query service. Writes are wrapped in awaitable
 * requests that carry the caller's initiator context and go through the event bus pipe. When a
 * login is added, the provider integration decides which of two private paths runs. One path
 * resolves the external user right away. The other stores a deferred login whose object id is the
 * submitted name. Both paths turn known conflict and resolution errors into malformed-value
 * responses tied to the offending request field.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.BusinessLogic.Services.IdP;
using Morph.Server.Dto.V1.IdentityManagement.UserLogins;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.UserLogins;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
namespace Morph.Server.WebConsole.Controllers.Api.V1;

/// <summary>
/// API controller supporting the management for the user identities
/// </summary>
[AuthorizeAccessRoles(Policy = "AdminAccess")]
[Route("api/v1/identity-management/users/{userId}/user-logins")]
[ServiceFilter(typeof(RequireInitiatorContextAttribute))]
public class IdentityManagementUserLoginsApiController : BaseApiController
{
    private readonly ICurrentInitiatorContext _currentContext;
    /// <summary>
    /// Carries every write in this controller; the awaited result exposes the created login in its
    /// Data property.
    /// </summary>
    private readonly IEventBusPipe<IdentityManagementUserLoginsApiController> _eventBusPipe;
    private readonly IUsersQueryService _usersQueryService;
    /// <summary>
    /// Used only by the immediate path to look up the external user on the provider before the
    /// login is created.
    /// </summary>
    private readonly IIdPIntegrationProvidersManager _idPIntegrationProvidersManager;

    public IdentityManagementUserLoginsApiController(
        ICurrentInitiatorContext currentContext,
        IEventBusPipe<IdentityManagementUserLoginsApiController> eventBusPipe,
        IUsersQueryService usersQueryService,
        IIdPIntegrationProvidersManager idPIntegrationProvidersManager)
    {
        _currentContext = currentContext;
        _eventBusPipe = eventBusPipe;
        _usersQueryService = usersQueryService;
        _idPIntegrationProvidersManager = idPIntegrationProvidersManager;
    }

    [HttpGet]
    public async Task<IActionResult> ListUserLogins(
        [FromRoute(Name = "userId")] string userIdRaw,
        [FromServices] IIdPDefinitionResolver idPDefinitionResolver)
    {
        // Builds the user id from the raw route segment before the aggregated user lookup, which
        // returns an optional value.
        var userId = UserId.FromString(userIdRaw);
        var userAggregatedRoot = await _usersQueryService.TryFindAggregatedUser(userId);

        if (userAggregatedRoot.IsNone())
        {
            return ErrorResponseBuilder.NotFound($"User with id {userId} not found");
        }

        // The aggregated root supplies every login of the user, and the resolver lets the builder
        // attach provider definition details to each item.
        var data = UserLoginsListDtoBuilder.ToDto(userAggregatedRoot.Value.AllUserLogins, idPDefinitionResolver);
        return Ok(data);
    }

    /// <summary>
    /// Picks the creation path from the target provider's capabilities and returns that path's task
    /// without awaiting it.
    /// </summary>
    [HttpPost]
    public Task<IActionResult> AddNewUserLogin(
        [FromRoute(Name = "userId")] string userIdRaw,
        [FromBody] UserLoginCreateRequestDto requestDto,
        [FromServices] IdPIntegrationProvidersManager idPManager,
        [FromServices] IIdPDefinitionResolver idPDefinitionResolver,
        CancellationToken cancellationToken)
    {
        var idPId = IdPId.FromString(requestDto.IdPId);

        // An unknown provider id, and a provider that cannot resolve users, both throw here
        // instead of returning an error response, unlike the failures handled in the private
        // paths.
        if (!idPManager.TryGetFor(idPId, out var idPIntegration))
        {
            throw new IdPMissingException();
        }

        if (!idPIntegration.CanResolveUser)
        {
            throw new IdPNotConfiguredException("Provider doesn't allow adding users.");
        }

        // A provider that resolves users but does not defer that step takes the immediate path,
        // which queries the provider now.
        if (!idPIntegration.DefersResolvingUser)
        {
            // The request is copied into a fresh DTO carrying only the provider id, name and
            // notes.
            var singleAddDto = new UserLoginCreateRequestDto
            {
                IdPId = requestDto.IdPId,
                FullyQualifiedName = requestDto.FullyQualifiedName,
                Notes = requestDto.Notes
            };
            // Overload resolution selects the private method, whose third parameter is the
            // resolver interface rather than the concrete manager.
            return AddNewUserLogin(userIdRaw, singleAddDto, idPDefinitionResolver, cancellationToken);
        }

        // For deferring providers the fully qualified name is also used as the deferred object id,
        // so no lookup happens at this point.
        var deferredAddDto = new UserLoginCreateDeferredRequestDto
        {
            IdPId = requestDto.IdPId,
            FullyQualifiedName = requestDto.FullyQualifiedName,
            DeferredObjectId = requestDto.FullyQualifiedName,
            Notes = requestDto.Notes
        };
        return AddNewDeferredUserLogin(userIdRaw, deferredAddDto, idPDefinitionResolver, cancellationToken);
    }

    /// <summary>
    /// Returns 204 once the bus has handled the delete request; this action does no user or login
    /// existence check of its own.
    /// </summary>
    [HttpDelete("{userLoginId}")]
    public async Task<IActionResult> DeleteUserLogin(
        [FromRoute(Name = "userId")] string userIdRaw,
        [FromRoute(Name = "userLoginId")] string userLoginIdRaw,
        CancellationToken cancellationToken)
    {
        var userId = UserId.FromString(userIdRaw);
        var userLoginId = UserLoginId.FromString(userLoginIdRaw);

        var request = new DeleteUserLogin(userId, userLoginId);
        var eventRequest = new DeleteUserLoginAwaitableRequest(_currentContext.InitiatorContext, request, cancellationToken);

        await _eventBusPipe.AwaitEvent(eventRequest);

        return NoContent();
    }

    /// <summary>
    /// Creates a login that the provider will resolve later, so only the provider definition is
    /// needed, not an external user record.
    /// </summary>
    private async Task<IActionResult> AddNewDeferredUserLogin(string userIdRaw, UserLoginCreateDeferredRequestDto requestDto,
        IIdPDefinitionResolver idPDefinitionResolver,
        CancellationToken cancellationToken)
    {
        var userId = UserId.FromString(userIdRaw);
        var idPId = IdPId.FromString(requestDto.IdPId);
        // Throws if the resolver has no definition for the provider id.
        var idPDefinition = idPDefinitionResolver.GetDefinition(idPId)
                            .ValueOrThrowException("Can't resolve idPDefinition");

        var actionRequest = new CreateDeferredUserLogin(userId, idPDefinition,
            requestDto.FullyQualifiedName, DeferredIdPObjectId.FromString(requestDto.DeferredObjectId),
            requestDto.Notes.SomeIfNotNullOrEmptyString());
        var eventRequest = new AddDeferredUserLoginAwaitableRequest(_currentContext.InitiatorContext, actionRequest,
            cancellationToken);

        try
        {

            var retValue = await _eventBusPipe.AwaitEvent(eventRequest);
            var createdResult = UserLoginsListDtoBuilder.ToDtoItem(retValue.Data, idPDefinitionResolver);
            return Ok(createdResult);
        }
        catch (IdentityAlreadyLinkedToAnotherUserException iaou)
        {
            return ErrorResponseBuilder.MalformedValue(nameof(requestDto.FullyQualifiedName), iaou.Message);
        }
        catch (UserAlreadyHasSpecifiedProviderLogin providerException)
        {
            return ErrorResponseBuilder.MalformedValue(nameof(requestDto.IdPId), providerException.Message);
        }
    }

    /// <summary>
    /// Asks the provider for the external user first and creates the login only if that lookup
    /// succeeds, so a failed lookup never reaches the event bus.
    /// </summary>
    private async Task<IActionResult> AddNewUserLogin(string userIdRaw, UserLoginCreateRequestDto requestDto,
        IIdPDefinitionResolver idPDefinitionResolver,
        CancellationToken cancellationToken)
    {
        var userId = UserId.FromString(userIdRaw);
        var idPId = IdPId.FromString(requestDto.IdPId);

        IdPExtUser idPExternalUser;
        try
        {
            idPExternalUser = await _idPIntegrationProvidersManager
                .ResolveUserAsync(idPId, requestDto.FullyQualifiedName, cancellationToken).ConfigureAwait(false);
        }
        catch (IdPConnectionException exception)
        {
            return ErrorResponseBuilder.MalformedValue(nameof(requestDto.IdPId), exception.Message);
        }
        catch (IdPMissingException exception)
        {
            return ErrorResponseBuilder.MalformedValue(nameof(requestDto.IdPId), exception.Message);
        }
        catch (ExternalSystemUserIdentityNotResolved exception)
        {
            return ErrorResponseBuilder.MalformedValue(nameof(requestDto.FullyQualifiedName), exception.Message);
        }

        // The resolved external user becomes part of the create request, and empty notes become an
        // absent value.
        var actionRequest = new CreateUserLogin(userId, idPExternalUser,
            requestDto.Notes.SomeIfNotNullOrEmptyString());
        var eventRequest = new AddUserLoginAwaitableRequest(_currentContext.InitiatorContext, actionRequest,
            cancellationToken);
        try
        {

            var retValue = await _eventBusPipe.AwaitEvent(eventRequest);
            var createdResult = UserLoginsListDtoBuilder.ToDtoItem(retValue.Data, idPDefinitionResolver);
            return Ok(createdResult);
        }
        catch (IdentityAlreadyLinkedToAnotherUserException iaou)
        {
            return ErrorResponseBuilder.MalformedValue(nameof(requestDto.FullyQualifiedName), iaou.Message);
        }
        catch (UserAlreadyHasSpecifiedProviderLogin providerException)
        {
            return ErrorResponseBuilder.MalformedValue(nameof(requestDto.IdPId), providerException.Message);
        }
    }
}
