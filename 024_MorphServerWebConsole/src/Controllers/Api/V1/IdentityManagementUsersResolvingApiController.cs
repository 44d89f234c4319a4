/*
 * Resolves a user name against either Morph's own accounts or an external identity provider, and
 * suggests matching users, for admin callers only. ResolveByName parses the provider id and picks
 * one of three paths: the built-in provider is looked up by user name, providers that resolve live
 * are queried through the providers manager, and providers that defer resolving are answered from
 * stored logins only. The two external paths then check whether an existing login already links
 * the identity to an account. If one does, they return that account; otherwise they return the
 * external identity itself. The suggest endpoint turns query parameters into a paged auto-suggest
 * request for the users directory service.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.IdP;
using Morph.Server.Dto.V1.IdentityManagement.UsersResolve;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// Provides functionality for resolving users external to Morph.
    /// </summary>
    [Route("api/v1/identity-management/users-resolver")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    [AuthorizeAccessRoles(Policy = "AdminAccess")]
    public class IdentityManagementUsersResolvingApiController : BaseApiController
    {
        private readonly ICurrentInitiatorContext _currentContext;
        private readonly IUsersQueryService _usersQueryService;
        private readonly IIdPIntegrationProvidersManager _idPIntegrationProvidersManager;
        private readonly IExtLoginAndGroupsQueryService _userLoginsQueryService;
        private readonly IEventBusPipe<IdentityManagementUsersResolvingApiController> _eventBusPipe;
        private readonly IUsersDirectoryService _usersDirectoryService;

        /// <summary>
        /// Every dependency arrives through the constructor and is kept in a readonly field, so
        /// each request uses the services injected for it.
        /// </summary>
        public IdentityManagementUsersResolvingApiController(ICurrentInitiatorContext currentContext, IUsersQueryService usersQueryService, IIdPIntegrationProvidersManager idPIntegrationProvidersManager, IExtLoginAndGroupsQueryService userLoginsQueryService,
            IEventBusPipe<IdentityManagementUsersResolvingApiController> eventBusPipe, IUsersDirectoryService usersDirectoryService)
        {
            _currentContext = currentContext;
            _usersQueryService = usersQueryService;
            _idPIntegrationProvidersManager = idPIntegrationProvidersManager;
            _userLoginsQueryService = userLoginsQueryService;
            _eventBusPipe = eventBusPipe;
            _usersDirectoryService = usersDirectoryService;
        }

        [HttpPost("resolve-by-name")]
        public async Task<IActionResult> ResolveByName([FromBody] UserResolveRequestDto requestDto, CancellationToken cancellationToken)
        {
            // The provider id is parsed once here, and each helper parses it again from the same
            // request string.
            var idPId = IdPId.FromString(requestDto.IdPId);

            // The built-in provider is settled before the provider lookup, so the existence and
            // capability checks below apply only to external providers.
            if (idPId.Equals(WellKnownIdPId.IntIdPId)) return await ResolveByUserNameAsync(requestDto, cancellationToken);

            // An unknown provider id and a provider that cannot resolve users are both reported as
            // a malformed IdPId field rather than as not-found.
            if (!_idPIntegrationProvidersManager.TryGetFor(idPId, out var idPIntegration)) return ErrorResponseBuilder.MalformedValue(nameof(requestDto.IdPId), "Provider with the specified id does not exist.");

            if (!idPIntegration.CanResolveUser) return ErrorResponseBuilder.MalformedValue(nameof(requestDto.IdPId), "Provider can't resolve users.");

            // Providers that resolve users live are queried directly; a provider that defers
            // resolving is answered from stored logins only.
            if (!idPIntegration.DefersResolvingUser) return await ResolveFromIdPAsync(requestDto, cancellationToken);

            return await ResolveFromDbAsync(requestDto, idPIntegration, cancellationToken);
            
        }

        /// <summary>
        /// Treats the requested name as a deferred object id and looks for a login already stored
        /// under it for this provider, without contacting the provider.
        /// </summary>
        private async Task<IActionResult> ResolveFromDbAsync(UserResolveRequestDto requestDto, IIdPIntegration provider, CancellationToken cancellationToken)
        {
            var idPId = IdPId.FromString(requestDto.IdPId);
            var deferredId = DeferredIdPObjectId.FromString(requestDto.FullyQualifiedName);

            var queryResult = await _userLoginsQueryService.FindUserByDeferredIdAsync(idPId, deferredId, cancellationToken);

            // A failed query is returned as a general error carrying the service's message, which
            // is distinct from "no login found".
            if (!queryResult.IsOk)
            {
                return ErrorResponseBuilder.GeneralError(queryResult.ErrorValue.Message);
            }

            var found = queryResult.ResultValue;
            if (found.IsSome())
            {
                var response = DtoBuilders.V1.IdentityManagement.UserResolving.UserResolveResponseDtoBuilder.ResolvedUserAccount(found.Value.User);

                return Ok(response);
            }

            // With no stored login, the external identity is built from the request alone: the
            // same name string supplies the strict object id, the fourth argument and the deferred
            // id, and an empty string fills the third argument.
            var responseDto = DtoBuilders.V1.IdentityManagement.UserResolving.UserResolveResponseDtoBuilder.ResolvedExtIdentity(new IdPExtUser(provider.IdPIdDefinition, StrictIdPObjectId.FromString(requestDto.FullyQualifiedName), "", requestDto.FullyQualifiedName, deferredId));
            return Ok(responseDto);
        }

        /// <summary>
        /// Asks the provider to resolve the name, then searches stored logins for the returned
        /// identity.
        /// </summary>
        private async Task<IActionResult> ResolveFromIdPAsync(UserResolveRequestDto requestDto, CancellationToken cancellationToken)
        {
            var idPId = IdPId.FromString(requestDto.IdPId);

            IdPExtUser resolvedUser;
            FindUserLoginByObjectId searchQuery;

            try
            {
                // Only the three exception types below become validation errors; any other
                // exception from the provider propagates out of the action.
                resolvedUser = await _idPIntegrationProvidersManager.ResolveUserAsync(idPId, requestDto.FullyQualifiedName, cancellationToken).ConfigureAwait(false);
            }
            catch (BusinessLogic.Services.IdentityManagement.Exceptions.IdPConnectionException icex)
            {
                // Connection failures and a missing provider are attributed to the IdPId field,
                // while an unresolvable name is attributed to FullyQualifiedName.
                return ErrorResponseBuilder.MalformedValue(nameof(requestDto.IdPId), icex.Message);
            }
            catch (BusinessLogic.Services.IdentityManagement.Exceptions.IdPMissingException impex)
            {
                return ErrorResponseBuilder.MalformedValue(nameof(requestDto.IdPId), impex.Message);
            }
            catch (BusinessLogic.Services.IdentityManagement.Exceptions.ExternalSystemUserIdentityNotResolved enrex)
            {
                return ErrorResponseBuilder.MalformedValue(nameof(requestDto.FullyQualifiedName), enrex.Message);
            }

            // The search key combines the provider id and the deferred id from the resolved user.
            // The strict object id is added as an optional value that is present only when it is
            // not null.
            searchQuery = new FindUserLoginByObjectId(resolvedUser.IdPDefinition.IdPId, resolvedUser.DeferredUserObjectId, resolvedUser.UserObjectId.SomeIfNotNull());

            var queryResult = await _userLoginsQueryService.FindUserAsync(searchQuery, cancellationToken);

            // A successful query answers either way: a linked account if one exists, otherwise the
            // identity as the provider returned it.
            if (queryResult.IsOk)
            {
                var found = queryResult.ResultValue;
                if (found.IsSome())
                {
                    var response = DtoBuilders.V1.IdentityManagement.UserResolving.UserResolveResponseDtoBuilder.ResolvedUserAccount(found.Value.User);

                    return Ok(response);
                }

                var responseDto = DtoBuilders.V1.IdentityManagement.UserResolving.UserResolveResponseDtoBuilder.ResolvedExtIdentity(resolvedUser);
                return Ok(responseDto);
            }

            return ErrorResponseBuilder.GeneralError(queryResult.ErrorValue.Message);
        }

        /// <summary>
        /// Looks up a Morph account by user name; a missing account is reported as a malformed
        /// FullyQualifiedName, not as 404.
        /// </summary>
        private async Task<IActionResult> ResolveByUserNameAsync(UserResolveRequestDto requestDto, CancellationToken cancellationToken)
        {
            var userName = UserName.FromString(requestDto.FullyQualifiedName);
            var aggregatedUser = await _usersQueryService.TryFindAggregatedUser(userName);

            if (aggregatedUser.IsNone()) return ErrorResponseBuilder.MalformedValue(nameof(requestDto.FullyQualifiedName), $"User account '{userName.AsString()}' not found.");

            var dtoResponse = DtoBuilders.V1.IdentityManagement.UserResolving.UserResolveResponseDtoBuilder.ResolvedUserAccount(aggregatedUser.Value.User);

            return this.Ok(dtoResponse);
        }

        /// <summary>
        /// The Range attributes declare offset as zero or more and limit as 1 to 1000, with 0 and
        /// 10 as the defaults when the parameters are omitted.
        /// </summary>
        [HttpGet("suggest")]
        public async Task<IActionResult> InternalAutoSuggest(CancellationToken cancellationToken,
            [FromQuery(Name = "userName")] string userName,
            [FromQuery(Name = "offset"), Range(0, int.MaxValue)] int offset = 0,
            [FromQuery(Name = "limit"), Range(1, 1000)] int limit = 10)
        {
            // A null, empty or whitespace userName becomes no filter; for example "  " maps to
            // None and "ann" to Some(UserName "ann"). The request takes limit before offset.
            var command = new AutoSuggestUsersRequest(userName.SomeIfNotNullOrWhiteSpace().OptionMap(UserName.FromString), limit, offset);
            // The initiator context set up by the RequireInitiatorContextAttribute filter is
            // passed to the directory service together with the request.
            var response = await _usersDirectoryService.AutoSuggestUsers(_currentContext.InitiatorContext, command, cancellationToken);

            var dto = DtoBuilders.V1.IdentityManagement.UserResolving.UserAutoSuggestResponseDtoBuilder.ToDto(response);

            return Ok(dto);
        }
    }
}
