/*
 * Provides admin-only endpoints to read, create, patch and delete user groups linked to external
 * identity providers. Reads go straight to the group query service. Writes are sent through the
 * event bus pipe as awaitable requests that carry the initiator context, and each action awaits
 * the outcome before responding. Creating a link first resolves the submitted name through the
 * provider manager, and failures are reported as malformed-value errors on the field that caused
 * them. Patching gives the bus a callback that applies the JSON patch to an update DTO built from
 * the stored group and validates it, so the patch works on the group's current state.
 */
namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Dto.V1;
    using FSLogic.Interfaces;
    using FSLogic.Interfaces.IdP;
    using FSLogic.Models;
    using Dto.V1.IdentityManagement.Groups;
    using Helper;
    using DtoBuilders.V1.IdentityManagement.Groups;
    using FSLogic.Models.UsersManagementModels;
    using Filters;
    using BusinessLogic.Services.IdentityManagement.Exceptions;
    using FSContracts;
    using Microsoft.AspNetCore.JsonPatch;
    using Microsoft.AspNetCore.Mvc;
    using Services;

    /// <summary>
    /// IdentityManagementGroupIdentitiesApiController
    /// </summary>
    [AuthorizeAccessRoles(Policy = "AdminAccess")]
    [Route("api/v1/identity-management/group-identities")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public class IdentityManagementGroupIdentitiesApiController : BaseApiController
    {
        private readonly ICurrentInitiatorContext _currentContext;
        /// <summary>
        /// Carries the write requests (add, patch, delete) and returns their results to the
        /// awaiting action.
        /// </summary>
        private readonly IEventBusPipe<IdentityManagementGroupIdentitiesApiController> _eventBusPipe;
        /// <summary>
        /// Resolves an external group name against a configured provider before a link is created.
        /// </summary>
        private readonly IIdPIntegrationProvidersManager _idPIntegrationProvidersManager;
        private readonly IUserGroupsQueryService _userGroupsQueryService;

        /// <summary>
        /// IdentityManagementGroupIdentitiesApiController
        /// </summary>
        public IdentityManagementGroupIdentitiesApiController(
            ICurrentInitiatorContext currentContext,
            IEventBusPipe<IdentityManagementGroupIdentitiesApiController> eventBusPipe,
            IIdPIntegrationProvidersManager idPIntegrationProvidersManager,
            IUserGroupsQueryService userGroupsQueryService)
        {
            _currentContext = currentContext;
            _eventBusPipe = eventBusPipe;
            _idPIntegrationProvidersManager = idPIntegrationProvidersManager;
            _userGroupsQueryService = userGroupsQueryService;
        }

        /// <summary>
        /// Get user group
        /// </summary>
        [HttpGet("{groupId}")]
        public async Task<IActionResult> GetGroup(
            [FromRoute(Name = "groupId")] string groupIdRaw,
            [FromServices] IIdPDefinitionResolver idPDefinitionResolver,
            CancellationToken cancellationToken)
        {
            var groupId = UserGroupId.FromString(groupIdRaw);

            // The group is read directly through the query service. No event bus request is used
            // for reads.
            var group = await _userGroupsQueryService.TryFindUserGroupAsync(groupId);
            if (group.IsNone())
            {
                return ErrorResponseBuilder.NotFound("Group not found");
            }

            // The IdP definition resolver is passed to the DTO builder.
            var dtoGroup = UserGroupDtoBuilder.ToDto(group.Value, idPDefinitionResolver);

            return Ok(dtoGroup);
        }

        /// <summary>
        /// Create group
        /// </summary>
        [HttpPost("bind-external")]
        public async Task<IActionResult> CreateExternalGroupLink(
            [FromBody] ExternalGroupCreateRequestDto requestDto,
            [FromServices] IIdPDefinitionResolver idPDefinitionResolver,
            CancellationToken cancellationToken)
        {
            // The provider id is parsed before any provider is contacted.
            var idPId = IdPId.FromString(requestDto.IdPId);
            IdPExtGroup resolvedGroup;
            try
            {
                // Yields the external group that the add request is built from.
                resolvedGroup = await _idPIntegrationProvidersManager.ResolveGroupAsync(idPId, requestDto.FullyQualifiedName, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is IdPConnectionException or IdPMissingException)
            {
                // A connection failure or a missing provider is reported against the IdPId field.
                return ErrorResponseBuilder.MalformedValue(nameof(requestDto.IdPId), ex.Message);
            }
            catch (ExternalSystemGroupIdentityNotResolved ex)
            {
                // A name the provider could not resolve is reported against FullyQualifiedName.
                return ErrorResponseBuilder.MalformedValue(nameof(requestDto.FullyQualifiedName), ex.Message);
            }
            catch (AdDistributionGroupNotSupported ex)
            {
                // AdDistributionGroupNotSupported is reported the same way as an unresolved name,
                // against FullyQualifiedName.
                return ErrorResponseBuilder.MalformedValue(nameof(requestDto.FullyQualifiedName), ex.Message);
            }

            // Null or empty Notes become an empty option. Whitespace-only notes are kept, because
            // this check is not the whitespace variant.
            var contentData = new UserGroupContent(requestDto.Notes.SomeIfNotNullOrEmptyString());

            var request = new AddExtUserGroupRequest(resolvedGroup, contentData);
            try
            {
                // The awaited request carries the initiator context and the cancellation token.
                // Its Data is the created group entity, which is mapped for the response.
                var result = await _eventBusPipe.AwaitEvent(new AddExtUserGroupAwaitableRequest(_currentContext.InitiatorContext, request, cancellationToken));

                var groupDto = UserGroupDtoBuilder.ToDto(result.Data, idPDefinitionResolver);
                return Ok(groupDto);
            }
            catch (Exception ex) when (ex is UserGroupNameAlreadyUsed or UserGroupAlreadyLinked)
            {
                // A name already in use, or a group that is already linked, is reported against
                // FullyQualifiedName, written here as a literal string.
                return ErrorResponseBuilder.MalformedValue("FullyQualifiedName", ex.Message);
            }
        }

        /// <summary>
        /// Patch group
        /// </summary>
        [HttpPatch("{groupId}")]
        public async Task<IActionResult> PatchExternalGroup(
            [FromRoute(Name = "groupId")] string groupIdRaw,
            [FromBody] JsonPatchDocument<UserGroupUpdateRequestDto> patchDocument,
            [FromServices] IIdPDefinitionResolver idPDefinitionResolver,
            CancellationToken cancellationToken)
        {
            // The request pairs the group id with a function that turns the stored group entity
            // into either new content or an error. The function is passed to the bus rather than
            // run here.
            var request = new PatchUserGroupRequest(
                    UserGroupId.FromString(groupIdRaw),
                    userGroupEntity =>
                    {
                        // The stored entity is first turned into an update DTO, so the patch
                        // operations apply to its current values.
                        UserGroupUpdateRequestDto groupDto = UserGroupDtoBuilder.ToUpdateDto(userGroupEntity);

                        // This ApplyTo overload records patch errors, such as a bad path, in
                        // ModelState rather than throwing.
                        patchDocument.ApplyTo(groupDto, this.ModelState);
                        // Validation adds its errors to the same ModelState. The return value is
                        // ignored because IsValid below covers both the patch errors and the
                        // validation errors.
                        this.TryValidateModel(groupDto);
                        if (!this.ModelState.IsValid)
                        {
                            return Microsoft.FSharp.Core.FSharpResult<UserGroupContent, object>.NewError(this.ModelState);
                        }

                        // On success, the validated DTO is converted into UserGroupContent.
                        return Microsoft.FSharp.Core.FSharpResult<UserGroupContent, object>.NewOk(
                            UserGroupDtoBuilder.ToContentData(groupDto));
                    });

            PatchUserGroupAwaitableRequest awaitableRequest = new(_currentContext.InitiatorContext, request, cancellationToken);
            var awaitResult = await _eventBusPipe.AwaitEvent(awaitableRequest);
            // Data is the FSharpResult that the callback produced, carried back through the bus.
            if (awaitResult.Data.IsError)
            {
                // The `as` cast recovers the ModelStateDictionary that the callback placed in the
                // error value.
                return ErrorResponseBuilder.BadArguments(awaitResult.Data.ErrorValue as Microsoft.AspNetCore.Mvc.ModelBinding.ModelStateDictionary);
            }

            var dtoGroup = UserGroupDtoBuilder.ToDto(awaitResult.Data.ResultValue, idPDefinitionResolver);

            return Ok(dtoGroup);
        }

        /// <summary>
        /// Delete group
        /// </summary>
        [HttpDelete("{groupId}")]
        public async Task<IActionResult> Delete(
            [FromRoute(Name = "groupId")] string groupIdRaw,
            CancellationToken cancellationToken)
        {
            // No existence check is made here. The id goes straight into the delete request, and
            // the controller answers 204 once the awaited bus request completes.
            var request = new DeleteUserGroupRequest(UserGroupId.FromString(groupIdRaw));
            var applicationEvent = new DeleteUserGroupAwaitableRequest(_currentContext.InitiatorContext, request, cancellationToken);
            await _eventBusPipe.AwaitEvent(applicationEvent);

            return NoContent();
        }
    }
}
