/*
 * Exposes admin-only create, read, patch and delete endpoints for user accounts. Reads go straight
 * to the users query service. Every write is wrapped in an awaitable request carrying the caller's
 * initiator context and the cancellation token, sent through the event bus pipe, and the awaited
 * result is mapped back to a DTO. Known domain exceptions from a write, such as a duplicate email
 * or user name, are caught and turned into field-level malformed-value errors. Patching works by
 * handing the pipe a function that is applied to the stored account.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.JsonPatch.Operations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.Dto.V1;
using Morph.Server.Dto.V1.IdentityManagement.Users;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement;
using Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.UserAccounts;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [AuthorizeAccessRoles(Policy = AccessPolicies.AdminAccess)]
    [Route("api/v1/identity-management/user-accounts")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public class IdentityManagementUserAccountsApiController : BaseApiController
    {
        private readonly ICurrentInitiatorContext _currentContext;
        private readonly IEventBusPipe<IdentityManagementUserAccountsApiController> _eventBusPipe;
        private readonly IUsersQueryService _usersQueryService;

        public IdentityManagementUserAccountsApiController(ICurrentInitiatorContext currentContext,
            IEventBusPipe<IdentityManagementUserAccountsApiController> eventBusPipe,
            IUsersQueryService usersQueryService)
        {
            this._currentContext = currentContext;
            this._eventBusPipe = eventBusPipe;
            this._usersQueryService = usersQueryService;
        }

        [HttpPost]
        public async Task<IActionResult> CreateUser(
            [FromServices] ISpacesService spacesService,
            [FromBody] UserAccountCreateRequestDto dto, 
            CancellationToken cancellationToken)
        {
            HashSet<IServerSpaceLight> initialSpaces = new HashSet<IServerSpaceLight>();
            // A null list means no enrollment. Otherwise every name must resolve, or the request
            // stops with a malformed-value error naming the first missing space. For example,
            // ["Sales", "Nope"] fails on "Nope", and no account is created.
            if (dto.EnrollIntoSpaces != null)
            {
                foreach (var spaceName in dto.EnrollIntoSpaces)
                {
                    var space = spacesService.TryGetSpace(spaceName);
                    if (OptionExt.IsNone(space))
                        return ErrorResponseBuilder.MalformedValue(nameof(dto.EnrollIntoSpaces),$"Space '{spaceName}' not found");
                    initialSpaces.Add(space.Value);
                }
            }

            // Full name and email use the null-or-empty option helper, notes use the null-only
            // helper, and the space set uses the empty-sequence helper. The fields therefore
            // differ in how an empty value is treated.
            var createModel = new FSLogic.Models.UsersManagementModels.CreateUserAccount(
                new UserAccountContent(
                    userName: UserName.FromString(dto.UserName),
                    fullName: OptionExt.SomeIfNotNullOrEmptyString(dto.FullName),
                    email: OptionExt.SomeIfNotNullOrEmptyString(dto.Email),
                    notes: OptionExt.SomeIfNotNull(dto.Notes),
                    state: UserAccountStateDtoBuilder.ToModel(dto.UserAccountState)
                ),
                OptionExt.SomeIfNotNullOrEmptySequence(initialSpaces)
            );
            // Bundles the caller's initiator context, which the class-level service filter
            // requires, with the model and cancellation token for the pipe.
            var createRequest = new CreateUserAccountAwaitableRequest(
                this._currentContext.InitiatorContext,
                createModel,
                cancellationToken);
            // Only the three exception types below are mapped to field errors; any other exception
            // from the pipe propagates out of the action.
            try
            {
                var result = await this._eventBusPipe.AwaitEvent(createRequest);
                return Ok(UserAccountDtoBuilder.ToDto(result.Data));
            }
            catch (UserEmailAlreadyUsedException e)
            {
                return ErrorResponseBuilder.MalformedValue("Email", e.Message);
            }
            catch (FSLogic.IdentityManagement.Exceptions.UserNameAlreadyUsedException e)
            {
                return ErrorResponseBuilder.MalformedValue("UserName", e.Message);
            }
            catch (WrongUserNameValue e)
            {
                return ErrorResponseBuilder.MalformedValue("UserName", e.Message);
            }
        }

        /// <summary>
        /// This read path bypasses the event bus and queries directly. A missing user yields
        /// not-found, and no initiator context is used.
        /// </summary>
        [HttpGet("{userId}")]
        public async Task<IActionResult> GetUser(
            [FromRoute(Name = "userId")] string userIdRaw)
        {
            var userId = UserId.FromString(userIdRaw);
            var result = await this._usersQueryService.TryFindUserAsync(userId);
            if (OptionExt.IsNone(result))
                return ErrorResponseBuilder.NotFound("User account not found");
            return Ok(UserAccountDtoBuilder.ToDto(result.Value));
        }

        [HttpPatch("{userId}")]
        public async Task<IActionResult> PatchUser(
            [FromRoute(Name = "userId")] string userIdRaw,
            [FromBody] JsonPatchDocument<UserAccountUpdateRequestDto> patchDocument, 
            CancellationToken cancellationToken)
        {
            // The patch function runs against the stored account entity. It rebuilds an update
            // DTO, applies the JSON Patch operations, and validates the result. It then returns
            // either the controller's ModelState as an error or the patched content. Errors from
            // ApplyTo and from validation accumulate in the same ModelState, so both surface
            // together in one response.
            var patchRequestModel = new FSLogic.Models.UsersManagementModels.PatchUserAccount(
                userId: UserId.FromString(userIdRaw),
                patchFunc: (userAccountEntity) =>
                {
                    var dto = UserAccountDtoBuilder.ToUpdateDto(userAccountEntity);

                    patchDocument.ApplyTo(dto, ModelState);

                    TryValidateModel(dto);

                    if (!ModelState.IsValid)
                        return FSharpResult<FSLogic.Models.UsersManagementModels.PatchUserAccountResult, object>.NewError(ModelState);

                    // The flag is true when any Replace operation's path contains "/UserName" in
                    // any letter case. A replace on "/userName" sets it, while an add or remove on
                    // that path does not.
                    var passwordWasChanged = patchDocument.Operations.Exists(x =>
                        x.OperationType == OperationType.Replace &&
                        x.path.IndexOf("/UserName", StringComparison.InvariantCultureIgnoreCase) != -1);

                    return FSharpResult<FSLogic.Models.UsersManagementModels.PatchUserAccountResult, object>.NewOk(
                        new FSLogic.Models.UsersManagementModels.PatchUserAccountResult(
                            patch: UserAccountDtoBuilder.ToContentData(dto),
                            userNameWasChanged: passwordWasChanged
                        ));
                }
            );
            var patchRequest = new PatchUserAccountAwaitableRequest(
                this._currentContext.InitiatorContext,
                patchRequestModel,
                cancellationToken);
            try
            {
                var result = await this._eventBusPipe.AwaitEvent(patchRequest);
                // A failed patch function comes back as an F# Result error. It is cast back to the
                // ModelState it was created from to build the bad-arguments response.
                if (result.Data.IsError)
                    return ErrorResponseBuilder.BadArguments(result.Data.ErrorValue as ModelStateDictionary);

                return Ok(UserAccountDtoBuilder.ToDto(result.Data.ResultValue));
            }
            catch (UserEmailAlreadyUsedException e)
            {
                return ErrorResponseBuilder.MalformedValue("Email", e.Message);
            }
            catch (FSLogic.IdentityManagement.Exceptions.UserNameAlreadyUsedException e)
            {
                return ErrorResponseBuilder.MalformedValue("UserName", e.Message);
            }
            catch (WrongUserNameValue e)
            {
                return ErrorResponseBuilder.MalformedValue("UserName", e.Message);
            }
        }

        [HttpDelete("{userId}")]
        public async Task<IActionResult> DeleteUser(
            [FromRoute(Name = "userId")] string userIdRaw,
            CancellationToken cancellationToken)
        {
            // Only UserCantBeDeletedException is translated, reported against the userId field. A
            // successful delete answers 204 with no body.
            try
            {
                var model = new FSLogic.Models.UsersManagementModels.DeleteUserAccountRequest(UserId.FromString(userIdRaw));

                var requestCommand = new DeleteUserAccountAwaitableRequest(
                    this._currentContext.InitiatorContext,
                    model,
                    cancellationToken);

                await this._eventBusPipe.AwaitEvent(requestCommand);
                return NoContent();
            }
            catch (UserCantBeDeletedException e)
            {
                return ErrorResponseBuilder.MalformedValue("userId", e.Message);
            }
        }
    }
}
