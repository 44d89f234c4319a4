/*
 * Serves a POST endpoint under a space's web-automation route that reports on a project file
 * together with the web tasks that already use it. The action takes the space from the request
 * context and checks that the initiator may create web tasks there. It then collects the web tasks
 * tied to the same project file from the space's web automation feature, and asks the space's
 * computing agent for the project details. A mapper combines both into the response. Exceptions
 * from the agent call become HTTP errors: a missing file gives not-found, access denial gives
 * forbidden, and anything else gives a general error with the exception message.
 */
namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using BusinessLogic.Interfaces;
    using BusinessLogic.Services.ComputingAgents;
    using BusinessLogic.Services.UsageTracker;
    using Dto.V1.WebAutomation.Project;
    using FSLogic.Authorization.Resources;
    using FSLogic.Interfaces;
    using FSLogic.Interfaces.AuthorizationInterfaces;
    using FSLogic.Models;
    using FSLogic.Models.WebHookGateway;
    using FSLogic.WebHooks.Interfaces;
    using Filters;
    using Helper;
    using FSLogic.Authorization.Operations;
    using DtoBuilders.V1.WebAutomation;
    using FSContracts;
    using Microsoft.AspNetCore.Mvc;
    using Services;

    /// <summary>
    /// GatewayWebTasksRoutinesApiController
    /// </summary>
    [Route("api/v1/space/{spaceid}/web-automation/web-task-routines")]
    [TrackRecentSection(TrackedFeature.WebAutomation)]
    public class GatewayWebTasksRoutinesApiController : FeatureBaseApiController
    {
        /// <summary>
        /// Request-scoped context that supplies both the current space and the initiator identity
        /// used in the authorization check.
        /// </summary>
        private readonly ICurrentContext _currentContext;
        private readonly IAuthorizationService _authorizationService;
        /// <summary>
        /// Resolves, per space, the agent that reads project files.
        /// </summary>
        private readonly IComputingAgentResolvingService _computingAgentResolvingService;
        private readonly IWebAutomationFeatureResolver _webAutomationFeatureResolver;

        /// <summary>
        /// GatewayWebTasksRoutinesApiController 
        /// </summary>
        public GatewayWebTasksRoutinesApiController(
            ICurrentContext currentContext,
            IAuthorizationService authorizationService,
            IComputingAgentResolvingService computingAgentResolvingService,
            IWebAutomationFeatureResolver webAutomationFeatureResolver)
        {
            _currentContext = currentContext;
            _authorizationService = authorizationService;
            _computingAgentResolvingService = computingAgentResolvingService;
            _webAutomationFeatureResolver = webAutomationFeatureResolver;
        }

        /// <summary>
        /// Project Info 
        /// </summary>
        [HttpPost("project-info")]
        public async Task<IActionResult> ProjectInfo(
           [FromBody] WebAutomationProjectInfoRequestDto request,
           CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;

            // Authorization is checked against the CreateWebTask operation on the space resource,
            // so a caller who cannot create web tasks in this space gets no project information.
            var authorizationResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new WebSpaceResource(space),
                WebTaskOperations.CreateWebTask);
            if (!authorizationResult.Succeeded)
            {
                // Returns a challenge built from the current context, and no lookup runs.
                return Challenge(_currentContext);
            }

            // A WebTaskId that is null, empty or whitespace-only becomes an empty option. Any
            // other value is parsed with WebTaskId.FromString. The option goes to the same-project
            // lookup together with the project path.
            var webTaskIdOption = request.WebTaskId.SomeIfNotNullOrWhiteSpace().OptionMap(WebTaskId.FromString);

            var webAutomationFeature = _webAutomationFeatureResolver.Resolve(space);
            // This call and the agent resolution below run before the try block, so their
            // exceptions do not pass through the error mapping further down.
            WebTaskAggregated[] sameProjectWebTasks = webAutomationFeature.WebTasks.WebTasksByProjectFile(request.ProjectPath, webTaskIdOption);

            var computingAgent = _computingAgentResolvingService.ResolveAgent(space);

            try
            {
                // The second argument is passed as null and the filter as
                // ParameterFilter.IncludeAll.
                MorphProjectDetails projectDetails = await computingAgent.MorphProjectServices.GetProjectDetailsAsync(request.ProjectPath, null, ParameterFilter.IncludeAll);

                // The response is built from both the same-project tasks and the agent's project
                // details.
                var response = DtoBuilders.V1.WebAutomation.ProjectInfoResponseDtoMapper.ToDto(sameProjectWebTasks, projectDetails);
                return Ok(response);
            }
            catch (Exception ex)
            {
                // The exception type picks the response. FileNotFoundException maps to not-found
                // and UnauthorizedAccessException maps to forbidden. Any other exception,
                // including other IOException types, falls through to the general error.
                if (ex is System.IO.FileNotFoundException)
                {
                    return ErrorResponseBuilder.NotFound("Project not found");
                }
                else if (ex is UnauthorizedAccessException)
                {
                    return ErrorResponseBuilder.Forbidden("Access to file is forbidden");
                }
                // The raw exception message is passed into the general error response.
                return ErrorResponseBuilder.GeneralError(ex.Message);
            }
        }
    }
}
