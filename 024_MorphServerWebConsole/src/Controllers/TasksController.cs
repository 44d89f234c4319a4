using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputationServices.ResultValidators;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.Extensions;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.ViewModels;

namespace Morph.Server.WebConsole.Controllers;

/// <summary>
/// The start link of a task (its GET trigger: the trigger URL the tasks API hands out, the "space_task_start" route
/// with the token of the task appended). A link whose token holds for the task (ITaskTriggerTokenSignatureBuilder:
/// the GET trigger on, the space password it was issued under; any token in a space open to anonymous users) starts
/// the task in the name of the initiator the token gives, and the page tells that it started; any other link is
/// answered 403, and one of a task or space that is not there 404.
/// </summary>
[ServiceFilter(typeof(WebErrorFilterAttribute))]
public class TasksController : Controller
{
    private readonly ISpacesManager _spacesManager;
    private readonly ISpaceTasksService _spaceTasksService;
    private readonly ITaskTriggerTokenSignatureBuilder _taskTriggerTokenSignatureBuilder;
    private readonly IComputationsManagementService _computationsManagementService;

    public TasksController(ISpacesManager spacesManager, ISpaceTasksService spaceTasksService,
        ITaskTriggerTokenSignatureBuilder taskTriggerTokenSignatureBuilder, IComputationsManagementService computationsManagementService)
    {
        _spacesManager = spacesManager;
        _spaceTasksService = spaceTasksService;
        _taskTriggerTokenSignatureBuilder = taskTriggerTokenSignatureBuilder;
        _computationsManagementService = computationsManagementService;
    }

    [HttpGet("space/{spaceName}/tasks/{id:guid}/start/{token?}", Name = "space_task_start")]
    public async Task<IActionResult> Start(string spaceName, Guid id, string token)
    {
        var space = _spacesManager.TryGetSpace(spaceName);
        var job = space == null ? null : _spaceTasksService.GetSpaceTaskOption(space.Value, id);
        if (job == null)
        {
            return NotFound();
        }

        if (_taskTriggerTokenSignatureBuilder.ValidateToken(space.Value, job.Value, token, HttpContext.GetRequestDetails())
            is not TriggerTokenValidationResult.Success validated)
        {
            return StatusCode(StatusCodes.Status403Forbidden);
        }

        var computation = await _computationsManagementService.StartTaskAsync(validated.Item, space.Value, job.Value, new List<JobParameter>(),
            NoResultValidator.Instance, UploadContextId.NotSet, CausalityId.None);
        return View("Started", new SpaceTaskStartedViewModel
        {
            SpaceName = space.Value.Name,
            SpaceNameNormalized = space.Value.NameNormalized,
            ProjectName = computation.DisplayName,
        });
    }
}
