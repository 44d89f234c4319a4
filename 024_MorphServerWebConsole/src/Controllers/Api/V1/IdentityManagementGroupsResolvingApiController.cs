/*
 * Serves an admin-only endpoint that resolves an external group name through an identity provider
 * and reports whether it is already linked to a local user group. It only reads and creates
 * nothing. The name is resolved by the provider manager, and provider failures become
 * malformed-value errors on the field that caused them. The local lookup then uses the provider id
 * with the object id of the resolved group. If a linked group exists, the response describes that
 * group. Otherwise it describes the unlinked external identity.
 */
namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using FSLogic.Interfaces;
    using FSLogic.Interfaces.IdP;
    using Dto.V1.IdentityManagement.GroupsResolve;
    using Helper;
    using DtoBuilders.V1.IdentityManagement.GroupResolving;
    using FSLogic.Models;
    using FSLogic.Models.UsersManagementModels;
    using Filters;
    using BusinessLogic.Services.IdentityManagement.Exceptions;
    using FSContracts;
    using Microsoft.AspNetCore.Mvc;
    using Services;

    /// <summary>
    /// IdentityManagementGroupsResolvingApiController
    /// </summary>
    [AuthorizeAccessRoles(Policy = "AdminAccess")]
    [Route("api/v1/identity-management/groups-resolver")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public class IdentityManagementGroupsResolvingApiController : BaseApiController
    {
        private readonly ICurrentInitiatorContext _currentContext;
        private readonly IIdPIntegrationProvidersManager _idPIntegrationProvidersManager;
        private readonly IUserGroupsQueryService _userGroupsQueryService;
        /// <summary>
        /// Held so the linked-group branch can build its response. The external-identity branch
        /// does not need it.
        /// </summary>
        private readonly IIdPDefinitionResolver _idPDefinitionResolver;
        private readonly IEventBusPipe<IdentityManagementGroupsResolvingApiController> _eventBusPipe;

        /// <summary>
        /// IdentityManagementGroupsResolvingApiController
        /// </summary>
        public IdentityManagementGroupsResolvingApiController(
            ICurrentInitiatorContext currentContext,
            IIdPIntegrationProvidersManager idPIntegrationProvidersManager,
            IUserGroupsQueryService userGroupsQueryService,
            IIdPDefinitionResolver idPDefinitionResolver,
            IEventBusPipe<IdentityManagementGroupsResolvingApiController> eventBusPipe)
        {
            _currentContext = currentContext;
            _idPIntegrationProvidersManager = idPIntegrationProvidersManager;
            _userGroupsQueryService = userGroupsQueryService;
            _idPDefinitionResolver = idPDefinitionResolver;
            _eventBusPipe = eventBusPipe;
        }

        /// <summary>
        /// Resolve 
        /// </summary>
        [HttpPost("resolve-by-name")]
        public async Task<IActionResult> Resolve([FromBody] UserGroupResolveRequestDto requestDto, CancellationToken cancellationToken)
        {
            // The provider id is parsed before the provider is contacted.
            var idPId = IdPId.FromString(requestDto.IdPId);

            FSLogic.Models.IdPExtGroup resolvedGroup;
            try
            {
                resolvedGroup = await _idPIntegrationProvidersManager.ResolveGroupAsync(idPId, requestDto.FullyQualifiedName, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is IdPConnectionException or IdPMissingException)
            {
                // Connection failures and missing providers are reported against IdPId.
                return ErrorResponseBuilder.MalformedValue(nameof(requestDto.IdPId), ex.Message);
            }
            catch (ExternalSystemGroupIdentityNotResolved ex)
            {
                // An unresolved name is reported against FullyQualifiedName.
                return ErrorResponseBuilder.MalformedValue(nameof(requestDto.FullyQualifiedName), ex.Message);
            }
            catch (AdDistributionGroupNotSupported ex)
            {
                // AdDistributionGroupNotSupported is reported the same way, against
                // FullyQualifiedName.
                return ErrorResponseBuilder.MalformedValue(nameof(requestDto.FullyQualifiedName), ex.Message);
            }

            // The local lookup key is the provider id plus the GroupObjectId returned by the
            // provider, not the name the caller submitted.
            var linkedGroupOrNone = await _userGroupsQueryService.TryFindByObjectIdAsync(
                new FindUserGroupByObjectIdRequest(idPId, resolvedGroup.GroupObjectId));

            UserGroupResolveResponseDto response;
            if (linkedGroupOrNone.IsSome())
            {
                // The linked-group response needs an instance built with the IdP definition
                // resolver.
                var builder = new UserGroupResolveResponseDtoBuilder(_idPDefinitionResolver);
                response = builder.ResolvedUserGroup(linkedGroupOrNone.Value);
                return Ok(response);
            }

            // No local link was found, so the static builder describes the resolved external group
            // itself.
            response = UserGroupResolveResponseDtoBuilder.ResolvedExtIdentity(resolvedGroup);

            return Ok(response);
        }
    }
}
