/*
 * Web API for reading, starting and cancelling space tasks by id, reachable with or without a
 * space segment in the route. Each action takes the space from the current context, authorizes the
 * caller against that space or task, and looks the task up by GUID. A start request may carry
 * parameters, which are kept only when the caller passes the stronger with-parameters check.
 * Status responses are built from the task's running flag, its project file name and its errors.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Morph.Server.WebConsole.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.WebConsole.ApiExceptions;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Microsoft.AspNetCore.Cors;
using Morph.Server.Dto.V1.Jobs;
using Morph.Server.WebConsole.Authorization;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.DtoBuilders.V1;
using System.Linq;
using Morph.Server.WebConsole.Helper;
using Morph.Scheduler;
using Morph.FSContracts;
using System.Collections.Immutable;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// AllowAnonymous lets unauthenticated callers reach the actions, which leaves access to the
    /// explicit authorization calls inside each action.
    /// </summary>
    [Route("api/v1/runningtasks")]
    [Route("api/v1/space/{spaceid}/runningtasks")]
    [AllowAnonymous]
	[ServiceFilter(typeof(RequireSpaceAttribute))]
    public class RunningTasksApiController : BaseApiController
    {
		private readonly ICurrentContext currentContext;
        private readonly IAuthorizationService authorizationService;
		private readonly IComputingAgentResolvingService computingAgentResolvingService;
        private readonly IJobTriggeringService jobTriggeringService;

		public RunningTasksApiController(ICurrentContext currentContext, IAuthorizationService authorizationService, IComputingAgentResolvingService computingAgentResolvingService, IJobTriggeringService jobTriggeringService)
		{
			this.currentContext = currentContext;
			this.authorizationService = authorizationService;
			this.computingAgentResolvingService = computingAgentResolvingService;
			this.jobTriggeringService = jobTriggeringService;
        }

		[HttpGet("{id}")]
        [AllowNoLicenceAccess]
		[EnableCors("RunTasks")]
		public async Task<IActionResult> Get(string id)
		{
			var space = currentContext.Space;
            // Reading a status needs only the space-wide task-listing requirement, not any right
            // on this particular task.
            var authorizationResult = await authorizationService.AuthorizeAsync(User, new ResourceBase(space), ContactOperations.TasksListRequirement);
			var listingResult = authorizationResult;
			if (!listingResult.Succeeded)
			{
				return Challenge(currentContext, "Tasks listing is forbidden.");
			}
            // An id that is not a GUID is turned into
            // a not-found response.
            if (!Guid.TryParse(id, out var taskId))
            {
                throw new ApiNotFoundException("Task with id " + id + " not found");
            }
            // Match unwraps the optional job or throws, so an unknown GUID gives the same
            // not-found error as a malformed id.
            ServerJob taskToStart = space.SpaceTasks.GetJobById(taskId)
                .Match(
                    j => j,
                    () => throw new ApiNotFoundException("Task with id " + id + " not found")
                );
            // The agent is resolved only for its file system, which reduces the project path to a
            // file name.
            var computingAgent = computingAgentResolvingService.ResolveAgent(space);
            var taskStatus = new RunningTaskStatusDto
            {
                Id = taskId.ToString("D"),
                IsRunning = taskToStart.IsRunning,
				ProjectName = string.IsNullOrWhiteSpace(taskToStart.ProjectPath)?string.Empty : computingAgent.FileSystem.PathGetFileName(taskToStart.ProjectPath),
                Errors = taskToStart.Errors.Select(JobDtoBuilder.JobExecutionErrorToDto).ToList()
            };
			return Ok(taskStatus);
        }

        [HttpPost("{id}")]
		[EnableCors("RunTasks")]
		public async Task<IActionResult> Post(string id)
        {
            // Starting without a body delegates with a null request, so the job runs with no
            // parameters.
            return await Post(id, null);
        }

        [HttpPost("{id}/payload")]
		[EnableCors("RunTasks")]
		public async Task<IActionResult> Post(string id, [FromBody] TaskStartRequestDto request)
        {
			var space = currentContext.Space;
			// Here a malformed id throws not-found before any authorization check, whereas Get
			// authorizes first.
			if (!Guid.TryParse(id, out var guid))
			{
				throw new ApiNotFoundException("Task with id " + id + " not found");
			}
            var job = space.SpaceTasks.GetJobById(guid).Match(j => j, () => throw new ApiNotFoundException("Task with id " + id + " not found"));
			// Execution is authorized against this job rather than only the space, so the job must
			// be found first.
			var executionResult = await authorizationService.AuthorizeAsync(User, new TaskResource(space, job), TaskOperations.TaskExecutionRequirement);
			if (!executionResult.Succeeded)
			{
				return Challenge(currentContext, "Task execution is disabled.");
			}
            var jobParameters = new List<JobParameter>();
			// A second, stricter check decides whether supplied parameters are honoured; failing
			// it still starts the job, with an empty parameter list.
			var authorizationResult = await authorizationService.AuthorizeAsync(User, new TaskResource(space, job), TaskOperations.TaskExecutionWithParametersRequirement);
			var hasFullAccess = authorizationResult.Succeeded;
            // A null request or null parameter list also leaves the list empty, as with a POST to
            // the plain id route.
            if (hasFullAccess && request?.TaskParameters != null)
            {
                jobParameters = request.TaskParameters.Select(x => new JobParameter(x.Name, x.Value)).ToList();
            }

            // Any start failure becomes a general error response carrying the exception message,
            // and no status is returned.
            try
            {
                await jobTriggeringService.StartJobManual(space, job, jobParameters);
            }
            catch (Exception e)
            {
                return ErrorResponseBuilder.GeneralError(e.Message);
            }

            IComputingAgent computingAgent = computingAgentResolvingService.ResolveAgent(space);
            // The status is read right after the start call, so IsRunning reflects the job at that
            // moment.
            var taskStatus = new RunningTaskStatusDto
			{
                Id = guid.ToString("D"),
				IsRunning = job.IsRunning,
				ProjectName = string.IsNullOrWhiteSpace(job.ProjectPath) ? string.Empty : computingAgent.FileSystem.PathGetFileName(job.ProjectPath),
                JobExecutionId = Guid.Empty.ToString("D"),
                Errors = job.Errors.Select(JobDtoBuilder.JobExecutionErrorToDto).ToList()
            };
			return Ok(taskStatus);
		}


		[HttpDelete("{id}")]
		[EnableCors("RunTasks")]
		public async Task<IActionResult> Delete(string id)
		{
			var space = currentContext.Space;
			// Cancelling is checked against the space-wide execution requirement, not against the
			// task itself.
			var authorizationResult = await authorizationService.AuthorizeAsync(User, new ResourceBase(space), ContactOperations.TaskExecutionRequirement);
			if (!authorizationResult.Succeeded)
			{
				return Challenge(currentContext);
			}
			// A malformed id or unknown task still answers 204 No Content, so the reply does not
			// show whether anything was cancelled.
			if (!Guid.TryParse(id, out var guid))
			{
				return NoContent();
			}
			var job = space.SpaceTasks.GetJobById(guid);

			// Cancellation is requested only when the optional holds a job.
			if (job.IsSome())
            {
                await jobTriggeringService.CancelJob(space, job.Value);
            }
			return NoContent();
		}
    }
}
