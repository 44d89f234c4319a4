/*
 * Exposes a paged search of the user groups that belong to one identity provider. The action
 * parses the route value into an IdPId, builds a request with offset and limit, and leaves
 * authorization to the groups directory service. That service signals refusal by throwing
 * OperationNotAuthorizedException, which is turned into a challenge carrying the exception's
 * message.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.WebConsole.DtoBuilders.V1.UserGroupsDirectory;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [Route("api/v1/groups-directory")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public class UserGroupsDirectoryApiController : BaseApiController
    {
        private readonly ICurrentInitiatorContext _currentContext;
        private readonly IUserGroupsDirectoryService _userGroupsDirectoryService;
        private readonly IEventBusPipe<UserGroupsDirectoryApiController> _eventBusPipe;

        public UserGroupsDirectoryApiController(
            ICurrentInitiatorContext currentContext,
            IUserGroupsDirectoryService userGroupsDirectoryService,
            IEventBusPipe<UserGroupsDirectoryApiController> eventBusPipe)
        {
            _currentContext = currentContext;
            _userGroupsDirectoryService = userGroupsDirectoryService;
            _eventBusPipe = eventBusPipe;
        }

        /// <summary>
        /// List user groups by specified IDP ID
        /// </summary>
        [HttpGet("by-idp/{idPId:idp}")]
        public async Task<IActionResult> UsersByIdPId([FromRoute(Name = "idPId"), Required] string idPIdRaw,
              CancellationToken cancellationToken,
              [FromQuery(Name = "offset"), Range(0, int.MaxValue)] int offset = 0,
              [FromQuery(Name = "limit"), Range(1, 1_000)] int limit = 10
          )
        {
            try
            {
                // Failures from IdPId.FromString are not caught here and leave the method as
                // exceptions.
                var request = new FindManyUserGroupsByIdPIdRequest(IdPId.FromString(idPIdRaw), limit: limit, offset: offset);

                var result = await _userGroupsDirectoryService.FindManyByIdPId(_currentContext.InitiatorContext, request, cancellationToken);
                var response = UserGroupsDirectorySearchResponseDtoBuilder.ToDto(result);
                return Ok(response);
            }
            catch (OperationNotAuthorizedException ame)
            {

                // Only the authorization exception is handled, and any other error from the
                // service propagates.
                return Challenge(_currentContext, ame.Message);
            }
        }
    }
}
