/*
 * Checks whether a space's scheduled tasks refer to parameters that a given project file no longer
 * declares. The action finds the space, checks status permission and then task-list permission,
 * and resolves a computing agent. It then maps the requested project path onto the space's public
 * folder and reads the project's assignable parameters. Each task bound to that same physical file
 * is compared against those parameters. Tasks that use unknown parameter names are reported with
 * their missing names and links, and an empty response means either nothing failed or nothing
 * could be checked.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.Dto.V1.Commands;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using AuthorizationInterfaces = Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// Both the route and the initiator-context filter apply to every action here; ServiceFilter
    /// resolves the filter from dependency injection.
    /// </summary>
    [Route("api/v1/commands")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public class CommandsController : BaseApiController
    {
        private readonly ISpacesManager _spacesManager;
        private readonly AuthorizationInterfaces.IAuthorizationService _authorizationService;
        private readonly ICurrentInitiatorContext _currentContext;
        private readonly IComputingAgentResolvingService _computingAgentResolvingService;
        private readonly ISpaceTasksService _spaceTasksService;


        public CommandsController(
            ISpacesManager spacesManager, 
            AuthorizationInterfaces.IAuthorizationService authorizationService,
            ICurrentInitiatorContext currentContext,
            IComputingAgentResolvingService computingAgentResolvingService,
            ISpaceTasksService spaceTasksService)
        {
            _spacesManager = spacesManager;
            _authorizationService = authorizationService;
            _currentContext = currentContext;
            _computingAgentResolvingService = computingAgentResolvingService;
            _spaceTasksService = spaceTasksService;
        }

        /// <summary>
        /// Returns an error only for a missing space, a missing or blank path, a missing file or an
        /// unreadable project; several other early exits return an empty success body.
        /// </summary>
        [HttpPost("validatetasks")]
        public async Task<IActionResult> ValidateTasks([FromBody] ValidateTasksRequestDto request, CancellationToken cancellationToken)
        {
            var space = _spacesManager.GetSpace(request.SpaceName);

            // Space lookup happens before any authorization, so an unknown space name is reported
            // as a bad argument even to callers without rights.
            if (space == null)
                return ErrorResponseBuilder.BadArguments(new FieldError("spaceName", "Space not found", FieldErrorType.NotFound), "Specified space not found");

            var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
               new SpaceResource(space),
               SpaceOperations.Status,
              cancellationToken);

            if (!authorizationResult.Succeeded)
            {
                // Only a failed status check denies the call outright; the later task-list check
                // does not.
                return Challenge(_currentContext);
            }


            // A space with tasks disabled gets an empty success, which callers cannot tell apart
            // from a passing validation.
            if (!space.SpaceFeatures.Tasks.IsEnabled) //if the space doesn't support tasks
                return Ok(new ValidateTasksResponseDto() {  });

            authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                new SpaceResource(space),
                TasksOperations.TasksList,
                cancellationToken);

            // Without task-list permission, validation is skipped quietly rather than challenged.
            if (!authorizationResult.Succeeded)
            {
                return Ok(new ValidateTasksResponseDto() { });
            }


            // The agent is resolved outside the try, so only the steps after it have
            // UnauthorizedAccessException turned into a forbidden response.
            var agent = _computingAgentResolvingService.ResolveAgent(space);
            try
            {
                var projectPath = request.ProjectPath;
                if (string.IsNullOrWhiteSpace(projectPath))
                    return ErrorResponseBuilder.BadArguments(new FieldError("projectPath", "projectPath was not defined", FieldErrorType.Required), "projectPath was not defined");


                // The mapped physical path serves twice: it locates the file, and tasks are
                // matched against it below.
                var physicalProjectPath = await agent.FileSystem.MapPathAsync(space.SpaceSettings.PublicFolder, projectPath);
                var fileInfo = await agent.FileSystem.GetFileInfoAsync(physicalProjectPath);
                if (!fileInfo.Exists)
                    return ErrorResponseBuilder.BadArguments(new FieldError("projectPath", "File not found", FieldErrorType.NotFound), "Specified file not found");


                Morph.Server.FSLogic.Models.MorphProjectDetails projectDetails = null;
                try
                {
                    // The catch below handles every exception here, including
                    // UnauthorizedAccessException, so access failures while reading the project
                    // become a general error rather than a forbidden one.
                    projectDetails = await agent.MorphProjectServices.GetProjectDetailsAsync(physicalProjectPath, Microsoft.FSharp.Core.FSharpOption<string>.None, ParameterFilter.IncludeAll);
                }
                catch (Exception ex)
                {
                    return ErrorResponseBuilder.GeneralError($"Unable to retrieve project from file {physicalProjectPath}. {ex.Message}");
                }

                // The HashSet uses the default string comparer, so parameter names match
                // case-sensitively, unlike the path match below.
                var projectParameters = new HashSet<string>(projectDetails.AssignableParameters.Select(x => x.Name));

                // Keyed by job, each holding that job's missing names; each job is visited once,
                // so Add never meets a duplicate key.
                var failedToStartTasks = new Dictionary<Morph.Server.FSLogic.Models.ServerJob, List<string>>();
                var failedParamNames = new HashSet<string>();

                var tasks = _spaceTasksService.GetTasksOrEmptyArray(space);

                var projectTasks = new LinkedList<Morph.Server.FSLogic.Models.ServerJob>();
                foreach (var serverJob in tasks)
                {
                    // Only the task's stored path is trimmed, and the match ignores case: a stored
                    // " C:\P\a.morph " matches a mapped "c:\p\A.morph". Tasks with no path are
                    // skipped.
                    if (serverJob.ProjectPath != null && string.Equals(physicalProjectPath, serverJob.ProjectPath.Trim(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        projectTasks.AddLast(serverJob);
                    }
                }

                foreach (var serverJob in projectTasks)
                {
                    // Example: project parameters {A, B} and task parameters {A, C} give
                    // failedParameters [C].
                    var failedParameters = new List<string>(serverJob.Parameters.Where(taskParameter => !projectParameters.Contains(taskParameter.Name)).Select(taskParameter => taskParameter.Name));
                    // failedParamNames gathers the missing names of all matching tasks, with
                    // duplicates removed, for the summary message.
                    failedParameters.ForEach(x => failedParamNames.Add(x));
                    if (failedParameters.Count > 0)
                        failedToStartTasks.Add(serverJob, failedParameters);
                }


                if (failedToStartTasks.Count==0)
                    return Ok(new ValidateTasksResponseDto() { });

                var response = new ValidateTasksResponseDto();
                foreach (var task in failedToStartTasks)
                {
                    var missingParameters = task.Value;
                    // A single name gives "Reference to missing parameter {C}"; two names give
                    // "Reference to missing parameters {C}, {D}".
                    var message = $"Reference to missing {(missingParameters.Count > 1 ? "parameters " : "parameter ")}";
                    message += string.Join(", ", missingParameters.Select(x=> "{"+x+"}"));

                    // Each failed task carries an absolute API link and a web-console edit link,
                    // both built from the current request.
                    response.FailedTasks.Add(new FailedTaskInfo()
                    {
                        MissingParameters = missingParameters,
                        TaskId = task.Key.IdAsString,
                        Message = message,
                        TaskApiUrl = UrlBuilderHelper.BuildAbsoluteUri(Request, UrlBuilderHelper.JoinUrl("/api/v1/tasks/", task.Key.IdAsString)).ToString(),
                        TaskWebUrl = UrlBuilderHelper.BuildAbsoluteUri(Request, UrlBuilderHelper.JoinUrl(space.NameNormalized, "/tasks/edit", task.Key.IdAsString)).ToString()
                    });
                }
                // The summary always uses the plural form and lists the union of missing names
                // across all failed tasks.
                response.Message = "Task validation failed. Reference to missing parameters " + string.Join(", ", failedParamNames.Select(x => "{" + x + "}"));

                return Ok(response);
            }
            catch (UnauthorizedAccessException)
            {
                // Access denied on the mapping or file-info calls surfaces as a forbidden API
                // error naming the path as the request gave it.
                throw new ApiForbiddenException($"Access to {request.ProjectPath} is denied.");
            }
        }
    }
}
