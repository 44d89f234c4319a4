/*
 * Exposes four read-only queries over the user directory: suggestions by user name, users by
 * identity provider, free-text search, and lookup by id. Each action turns its route or query
 * values into a request model and passes it to IUsersDirectoryService together with the caller's
 * initiator context. It then maps the result through UsersDirectorySearchResponseDtoBuilder.
 * Authorization is decided inside the service, and an OperationNotAuthorizedException from it
 * becomes a challenge response carrying the exception message.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.WebConsole.DtoBuilders.V1.UsersDirectory;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [Route("api/v1/users-directory")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public class UsersDirectoryApiController : BaseApiController
    {
        private readonly ICurrentInitiatorContext _currentContext;
        private readonly IUsersDirectoryService _usersDirectoryService;
        private readonly IEventBusPipe<UsersDirectoryApiController> _eventBusPipe;

        public UsersDirectoryApiController(ICurrentInitiatorContext currentContext, IUsersDirectoryService usersDirectoryService, IEventBusPipe<UsersDirectoryApiController> eventBusPipe)
        {
            _currentContext = currentContext;
            _usersDirectoryService = usersDirectoryService;
            _eventBusPipe = eventBusPipe;
        }

        /// <summary>
        /// The attributes declare offset as 0 or more and limit as 1 to 1000, defaulting to 0 and
        /// 10 when absent. The by-idp and search actions repeat the same bounds.
        /// </summary>
        [HttpGet("suggest")]
        public async Task<IActionResult> AutoSuggest(
            CancellationToken cancellationToken,
            [FromQuery(Name = "userName")] string userName,
            [FromQuery(Name = "offset"), Range(0, int.MaxValue)]
            int offset = 0,
            [FromQuery(Name = "limit"), Range(1, 1000)]
            int limit = 10
        )
        {
            try
            {
                var response =
                    await _usersDirectoryService.AutoSuggestUsers(_currentContext.InitiatorContext,
                        new AutoSuggestUsersRequest(
                            OptionExt.SomeIfNotNullOrWhiteSpace(userName).OptionMap(UserName.FromString),
                            limit, offset
                        ), cancellationToken);

                var responseDto = UsersDirectorySearchResponseDtoBuilder.ToDto(response);
                return Ok(responseDto);
            }
            catch (OperationNotAuthorizedException e)
            {
                // Only authorization failures are translated here; any other exception from the
                // service propagates.
                return Challenge(_currentContext, e.Message);
            }
        }

        /// <summary>
        /// This action is chosen only when the idp route constraint matches, and IdPId.FromString
        /// then converts the raw value.
        /// </summary>
        [HttpGet("by-idp/{idPId:idp}")]
        public async Task<IActionResult> UsersByIdPId(
            [FromRoute(Name = "idPId")]
            [Required]
            string idPIdRaw,
            CancellationToken cancellationToken,
            [FromQuery(Name = "offset"), Range(0, int.MaxValue)]
            int offset = 0,
            [FromQuery(Name = "limit"), Range(1, 1000)]
            int limit = 10
        )
        {
            try
            {
                var response =
                    await _usersDirectoryService.FindManyByIdPId(_currentContext.InitiatorContext,
                        new FindManyUsersByIdPIdRequest(
                            IdPId.FromString(idPIdRaw),
                            limit, offset
                        ), cancellationToken);

                var responseDto = UsersDirectorySearchResponseDtoBuilder.ToDto(response);
                return Ok(responseDto);
            }
            catch (OperationNotAuthorizedException e)
            {
                return Challenge(_currentContext, e.Message);
            }
        }

        [HttpGet("search")]
        public async Task<IActionResult> Search(
            CancellationToken cancellationToken,
            [FromQuery(Name = "q")] string q,
            [FromQuery(Name = "offset"), Range(0, int.MaxValue)]
            int offset = 0,
            [FromQuery(Name = "limit"), Range(1, 1000)]
            int limit = 10
        )
        {
            try
            {
                var response =
                    await _usersDirectoryService.SearchUsers(_currentContext.InitiatorContext,
                        new AdvancedSearchUsersRequest(
                            OptionExt.SomeIfNotNullOrWhiteSpace(q),
                            limit, offset
                        ), cancellationToken);

                var responseDto = UsersDirectorySearchResponseDtoBuilder.ToDto(response);
                return Ok(responseDto);
            }
            catch (OperationNotAuthorizedException e)
            {
                return Challenge(_currentContext, e.Message);
            }
        }

        [HttpGet("lookup")]
        public async Task<IActionResult> Lookup(
            CancellationToken cancellationToken,
            [FromQuery(Name = "id")]
            [Required]
            string id
        )
        {
            try
            {
                var response = await _usersDirectoryService.LookupUser(_currentContext.InitiatorContext,
                    new LookupUsersRequest(
                        UserId.FromString(id)
                    ), cancellationToken);

                // When the service finds no user, the action returns a bare 404, and only a found
                // user reaches the DTO builder.
                if (response.IsNone())
                {
                    return NotFound();
                }

                var responseDto = UsersDirectorySearchResponseDtoBuilder.ToDto(response.Value);
                return Ok(responseDto);
            }
            catch (OperationNotAuthorizedException e)
            {
                return Challenge(_currentContext, e.Message);
            }
        }
    }
}
