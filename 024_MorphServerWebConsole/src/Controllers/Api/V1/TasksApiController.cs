/*
 * Serves the HTTP API under api/v1/space/{spaceid}/tasks for listing, reading, creating, updating,
 * enabling or disabling and deleting the tasks of the current space, and for paging through a
 * task's finished-run journal. Each action reads the space from the per-request context and checks
 * authorization against either the whole space or one specific task. Failed checks are answered
 * through the Challenge overrides, which first report a space whose tasks feature is switched off.
 * Create, update, mode change and delete each write through the space's task repository and then
 * enqueue a task event carrying the project path. Most actions answer with a DTO that includes the
 * task's count of active runs and a freshly signed trigger URL; a few legacy endpoints only return
 * a general error.
 */
#region

using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.DataDrivers;
using Morph.Engine.Core.Models;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.FileSystbridaRen;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.Dto.V1.Common;
using Morph.Server.Dto.V1.Journal;
using Morph.Server.Dto.V1.Journal.Filters;
using Morph.Server.Dto.V1.Parameters;
using Morph.Server.Dto.V1.Tasks;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using Morph.Server.WebConsole.Validators.VLatest;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
  /// <summary>
  /// API endpoints related to tasks
  /// </summary>
  [Route("api/v1/space/{spaceid}/tasks")]
  [ServiceFilter(typeof(RequireSpaceContextAttribute))]
  [ServiceFilter(typeof(ForbidLegacyClientsAccessAttribute))]
  public class TasksApiController : BaseApiController
  {
    /// <summary>
    /// Per-request context: every action takes the space and the initiator from it, and the
    /// Challenge overrides read the space's feature flags from it.
    /// </summary>
    readonly ICurrentContext _currentContext;
    readonly IAuthorizationService _authorizationService;
    /// <summary>
    /// Used only by BuildJobTriggerUrl, which appends the token it generates to the trigger route
    /// URL.
    /// </summary>
    readonly ITaskTriggerTokenSignatureBuilder _taskTriggerTokenSignatureBuilder;
    /// <summary>
    /// Resolves the computing agent of a space; its project services supply project details, and
    /// its file system is used by the validator and by Delete.
    /// </summary>
    readonly IComputingAgentResolvingService _computingAgentResolvingService;
    readonly IActionsJournalService _actionsJournalService;
    /// <summary>
    /// Mutating actions enqueue their task event here only after the repository has been changed.
    /// </summary>
    readonly IEventBusPipe<TasksApiController> _eventBusPipe;
    /// <summary>
    /// Gives the number of active runs per event source; each task DTO gets the count for
    /// RunSessionSourceType.NewRegularTask of that task's ID.
    /// </summary>
    readonly IComputationsCollection _computationsCollection;
    readonly ISpaceTasksService _spaceTasksService;

    /// <summary>
    /// Only stores the injected services; nothing is validated or resolved here.
    /// </summary>
    public TasksApiController(ICurrentContext currentContext, IAuthorizationService authorizationService,
        ITaskTriggerTokenSignatureBuilder taskTriggerTokenSignatureBuilder,
        IComputingAgentResolvingService computingAgentResolvingService, IActionsJournalService actionsJournalService,
        IEventBusPipe<TasksApiController> eventBusPipe, IComputationsCollection computationsCollection,
        ISpaceTasksService spaceTasksService) {
      _currentContext = currentContext;
      _authorizationService = authorizationService;
      _taskTriggerTokenSignatureBuilder = taskTriggerTokenSignatureBuilder;
      _computingAgentResolvingService = computingAgentResolvingService;
      _actionsJournalService = actionsJournalService;
      _eventBusPipe = eventBusPipe;
      _computationsCollection = computationsCollection;
      _spaceTasksService = spaceTasksService;
    }

    /// <summary>
    /// Gets all tasks for the given data space.
    /// </summary>
    [HttpGet]
    [AllowNoLicenceAccess]
    [ResponseCache(Location = ResponseCacheLocation.None, NoStore = true)]
    [EnableCors("RunTasks")]
    public async Task<IActionResult> ListTasks(CancellationToken cancellationToken) {
      var space = _currentContext.Space;

      // Authorization is checked against the whole space with the listing operation, not per task,
      // so a caller who passes sees every task returned by GetTasks.
      var authorization = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), TasksOperations.TasksList, cancellationToken);
      if (!authorization.Succeeded)
        return Challenge(_currentContext, "Tasks listing is forbidden.");

      var responseDto = new TasksListDto();

      var spaceTasks = _spaceTasksService.GetTaskRepository(space).SpaceTasks.GetTasks();
      // Each task becomes a short DTO, in the order GetTasks returns them, with its own active-run
      // count.
      foreach (var spaceTask in spaceTasks)
        responseDto.Values.Add(TaskShortDtoBuilder.ToDto(spaceTask, _computationsCollection.GetActiveCountPerEventSource(space.NameNormalized,RunSessionSourceType.NewRegularTask(spaceTask.ID) )));

      return Ok(responseDto);
    }

    [HttpPost("GetProjectInfo")]
    [AllowNoLicenceAccess]
    public async Task<IActionResult> GetProjectInfo([FromBody] Dto.V1.Projects.GetMorphProjectInfoRequestDto requestDto, CancellationToken cancellationToken) {
      var space = _currentContext.Space;

      // Project info is guarded by the same space-level listing operation as ListTasks.
      var authorization = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), TasksOperations.TasksList, cancellationToken);
      if (!authorization.Succeeded)
        return Challenge(_currentContext, "Tasks listing is forbidden.");

      var computingAgent = _computingAgentResolvingService.ResolveAgent(space);

      // Any exception from agent lookup of the project is turned into a response by MapException
      // instead of propagating.
      try {
        var projectInfo = await computingAgent.MorphProjectServices.GetProjectDetailsAsync(requestDto.ProjectFilePath, null, null);

        return Ok(MorphProjectInfoDtoBuilder.ToDto(projectInfo));
      }
      catch (Exception e) {
        return MorphProjectInfoDtoBuilder.MapException(e);
      }
    }

    /// <summary>
    /// Gets all needed information for the task.
    /// </summary>
    /// <param name="mode">Mode describes in what format should be returned the computations parameters, either legacy or extended</param>
    /// <returns>The task with the specified ID.</returns>
    /// <response code="200">OK. The task was found.</response>
    /// <response code="404">The task was not found.</response>
    [HttpGet("{id:guid}")]
    [AllowNoLicenceAccess]
    [ResponseCache(Location = ResponseCacheLocation.None, NoStore = true)]
    [EnableCors("RunTasks")]
    public async Task<IActionResult> Get(Guid id, CancellationToken cancellationToken,
        [FromQuery] string mode = "legacy") {
      var space = _currentContext.Space;

      // Reading one task uses the space-level listing operation, so no task-specific permission is
      // checked here.
      var authorization = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), TasksOperations.TasksList, cancellationToken);

      if (!authorization.Succeeded)
        return Challenge(_currentContext, "Task reading is forbidden.");


      // Match unwraps the option; when no task has this ID the lambda throws ApiNotFoundException
      // instead of returning a result.
      var job = _spaceTasksService.GetTaskRepository(space).SpaceTasks.GetJobById(id).Match(j => j,
          () => { throw new ApiNotFoundException($"Task with  id = {id} not found"); });


      // Stays None when resolving the agent or reading the project throws, or when the agent
      // returns null (SomeIfNotNull), so the task is still returned without project details.
      var projectDetails = FSharpOption<MorphProjectDetails>.None;

      try {
        var agent = _computingAgentResolvingService.ResolveAgent(space);

        projectDetails = (await agent.MorphProjectServices.GetProjectDetailsAsync(job.ProjectPath, null, null))
            .SomeIfNotNull();
      }
      catch (Exception) {
        // ignored
      }

      var triggerUrl = BuildJobTriggerUrl(space, job);

      var builder = new TaskDtoBuilder();
      // Only the exact string "extended" selects Extended; any other value, such as "Extended" or
      // "EXTENDED", falls back to Legacy.
      var taskDto = builder.Build(job, projectDetails,
          mode == "extended" ? TaskDtoBuilder.ParameterConversationMode.Extended : TaskDtoBuilder.ParameterConversationMode.Legacy,
          _computationsCollection.GetActiveCountPerEventSource(space.NameNormalized,RunSessionSourceType.NewRegularTask(job.ID) ),
          triggerUrl);

      return Ok(taskDto);
    }

    /// <summary>
    /// Enables or disables the task.
    /// </summary>
    /// <returns>The task with the specified ID.</returns>
    /// <response code="200">OK. The task was found.</response>
    /// <response code="404">The task was not found.</response>
    [HttpPost("{id}/changeMode")]
    public async Task<IActionResult> ChangeMode(Guid id, [FromBody] TaskChangeModeRequestDto request,
        CancellationToken cancellationToken) {
      var space = _currentContext.Space;
      // The task is looked up before authorization, so an unknown ID throws not-found before any
      // permission check runs.
      var job = _spaceTasksService.GetTaskRepository(space).SpaceTasks.GetJobById(id).Match(j => j,
          () => { throw new ApiNotFoundException($"Task with  id = {id} not found"); });


      // Authorized against this specific task with the enable/disable operation.
      var authorization = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceTaskResource(space, job), SpecificTaskOperations.TaskEnableDisable, cancellationToken);
      if (!authorization.Succeeded)
        return Challenge(_currentContext);

      // Record which transition was made; both staying false means the request changed nothing.
      var jobTaskEnabled = false;
      var taskDisabled = false;

      // A null TaskEnabled requests no change. Example: TaskEnabled = true on a task that is not
      // disabled matches neither branch, so both flags stay false and the action answers with the
      // conflict below.
      if (request.TaskEnabled.HasValue) {
        if (request.TaskEnabled.Value && job.IsDisabled) {
          job.Enable();
          jobTaskEnabled = true;
        }
        else if (!request.TaskEnabled.Value && !job.IsDisabled) {
          job.Disable();
          taskDisabled = true;
        }
      }

      var repo = _spaceTasksService.GetTaskRepository(space).SpaceTasks;

      // The non-short-circuit | evaluates both flags, giving the same result as || here; at most
      // one of them can be true.
      if (taskDisabled | jobTaskEnabled) {
        // The change is persisted before the task is read back for the response DTO.
        repo.UpdateJob(job);

        // Unlike create, update and delete, the event here carries the project path with no
        // last-modified time.
        var projectModel = new ProjectDetails(job.ProjectPath,
            FSharpOption<DateTime>.None);

        // Read back as an option; its Value is used below without a None check.
        var updatedJob = repo.GetJobById(id);

        // At most one of the two events is enqueued, because the branches above set at most one
        // flag.
        if (taskDisabled)
          _eventBusPipe.EnqueueEvent(new TaskDisabledEvent(_currentContext.InitiatorContext, space, id, FSharpOption<ProjectDetails>.Some(projectModel)));

        if (jobTaskEnabled)
          _eventBusPipe.EnqueueEvent(new TaskEnabledEvent(_currentContext.InitiatorContext, space, id, FSharpOption<ProjectDetails>.Some(projectModel)));

        var triggerUrl = BuildJobTriggerUrl(space, job);

        var builder = new TaskDtoBuilder();
        // Built without project details and with legacy parameter formatting.
        var taskDto = builder.Build(updatedJob.Value, null,
            TaskDtoBuilder.ParameterConversationMode.Legacy,
            _computationsCollection.GetActiveCountPerEventSource(space.NameNormalized, RunSessionSourceType.NewRegularTask((job.ID))),
            triggerUrl);

        return Ok(taskDto);
      }


      // Reached when TaskEnabled was omitted or already matched the task's current state.
      return ErrorResponseBuilder.Conflict("Task already in specified state");
    }

    /// <summary>
    /// Deletes all the errors of a given task obsoleted since v5.0 .
    /// </summary>
    [HttpDelete("{id}/errors")]
    public IActionResult DismissErrors(Guid id) =>
        ErrorResponseBuilder.GeneralError("Feature excluded since v5.0");

    /// <summary>
    /// Gets all jobs' journal history which are finished.
    /// </summary>
    /// <param name="continuationToken">The starting point of the query</param>
    /// <param name="direction">The Navigation direction </param>
    /// <param name="maxItems">The top count to return</param>
    [HttpGet("{id:guid}/workflows/journal/all/{direction}/{continuationToken?}")]
    public async Task<IActionResult> GetFinishedRuns(Guid id,
        CancellationToken cancellationToken,
        [FromServices] IWorkflowsJournalRecordsFetcher journalRecordsFetcher,
        [FromServices] IWorkflowsJournalQueryBuilder journalQueryBuilder,
        [FromRoute] string continuationToken,
        [FromRoute] NavigationDirectionDto direction = NavigationDirectionDto.BackwardFirstPage,
        [FromQuery] ushort maxItems = 50){
      var space = _currentContext.Space;
      // The task must exist before authorization is checked against it with the journal-view
      // operation.
      var job = _spaceTasksService.GetTaskRepository(space).SpaceTasks.GetJobById(id).Match(j => j,
          () => { throw new ApiNotFoundException($"Task with  id = {id} not found"); });


      var authorization = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceTaskResource(space, job), SpecificTaskOperations.TaskJournalView, cancellationToken);
      if (!authorization.Succeeded)
        return Challenge(_currentContext, "Getting a task journal is forbidden.");

      // The query builder is injected per request; it is configured through chained calls and only
      // then built. The null filter set limits the query to this space and task alone. maxItems is
      // a ushort, so it ranges from 0 to 65535 and defaults to 50, and continuationToken is null
      // when the optional route segment is omitted.
      journalQueryBuilder
          .WithFilter(JournalFiltersMapper.MapFinishedWorkflowsSpaceTaskFilter(space.Name, job.ID, null))
          .WithMaxItems(maxItems)
          .WithContinuationToken(continuationToken)
          .WithDirection(direction);

      var preparedQuery = journalQueryBuilder.Build();

      // The fetched page is returned as is, without mapping.
      var resultCore = await journalRecordsFetcher.FetchData(preparedQuery, cancellationToken);
      return Ok(resultCore);
    }

    /// <summary>
    /// Queries the journal using the request's filter specification.
    /// </summary>
    [HttpPost("{id:guid}/workflows/journal/filter/{direction}/{continuationToken?}")]
    public async Task<IActionResult> FilterFinishedRuns(Guid id,
    CancellationToken cancellationToken,
    [FromServices] IWorkflowsJournalRecordsFetcher journalRecordsFetcher,
    [FromServices] IWorkflowsJournalQueryBuilder journalQueryBuilder,
    [FromBody] FinishedWorkflowsFilterSetDto requestDto,
    [FromRoute] string continuationToken,
    [FromRoute]
    NavigationDirectionDto direction = NavigationDirectionDto.BackwardFirstPage,
    [FromQuery] ushort maxItems = 50) {

      var space = _currentContext.Space;
      // Same lookup and journal-view check as GetFinishedRuns; only the filter differs.
      var job = _spaceTasksService.GetTaskRepository(space).SpaceTasks.GetJobById(id).Match(j => j,
          () => { throw new ApiNotFoundException($"Task with  id = {id} not found"); });


      var authorization = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceTaskResource(space, job), SpecificTaskOperations.TaskJournalView, cancellationToken);
      if (!authorization.Succeeded)
        return Challenge(_currentContext, "Getting a task journal is forbidden.");

      // The body's filter set is passed to the mapper together with the space name and task ID, in
      // place of the null used by GetFinishedRuns.
      journalQueryBuilder
          .WithFilter(JournalFiltersMapper.MapFinishedWorkflowsSpaceTaskFilter(space.Name, job.ID, requestDto))
          .WithMaxItems(maxItems)
          .WithContinuationToken(continuationToken)
          .WithDirection(direction);

      var preparedQuery = journalQueryBuilder.Build();

      var resultCore = await journalRecordsFetcher.FetchData(preparedQuery, cancellationToken);
      return Ok(resultCore);
    }

    /// <summary>
    /// Fetching the legacy proxy logs for a given proxy task obsoleted since v5.0 
    /// </summary>
    [HttpGet("{id}/log")]
    [AllowNoLicenceAccess]
    [ResponseCache(Location = ResponseCacheLocation.None, NoStore = true)]
    [EnableCors("RunTasks")]
    public IActionResult GetLog(String id, String fields, String token) {
      // Answers with a general error whatever the arguments are.
      return ErrorResponseBuilder.GeneralError("Feature excluded since v5.0");
    }

    /// <summary>
    /// Deletes the contents of the proxy journal. Feature disabled since v5.0
    /// </summary>
    [HttpDelete("{id}/log")]
    public IActionResult DropLog(String id) {
      // Answers with a general error whatever the task ID is.
      return ErrorResponseBuilder.GeneralError("Feature disabled.");
    }

    /// <summary>
    /// Being virtual, a derived class can substitute its own validator; Post calls ValidateCreate
    /// on it and Put calls ValidateEdit.
    /// </summary>
    protected virtual TaskEditValidator CreateValidator(IAgentFileSystem agentFileSystem, ISpaceTasksService spaceTasksService) {
      return new TaskEditValidator(agentFileSystem, spaceTasksService);
    }

    /// <summary>
    /// Creates a new task.
    /// </summary>
    /// <param name="request">Configuration of the task to be created.</param>
    /// <returns>HTTP status code 201 with Location response header and an indication resource state.</returns>
    /// <response code="201">Created. The task was created sucessfully.</response>
    /// <response code="400">Bad request. See response content for more details.</response>
    [HttpPost]
    public async Task<IActionResult> Post([FromBody] TaskUpdateRequestDto request, CancellationToken cancellationToken) {
      var space = _currentContext.Space;
      var agent = _computingAgentResolvingService.ResolveAgent(space);


      // Validation runs before authorization here, so a malformed request gets BadArguments even
      // from a caller who lacks permission to create tasks. The validator also supplies the
      // project's last-modified time used in the created event.
      var validator = CreateValidator(agent.FileSystem, _spaceTasksService).ValidateCreate(request);
      if (!validator.IsValid)
        return ErrorResponseBuilder.BadArguments(validator.GetErrors(), "Multiple errors in request");

      var builder = new TaskDtoBuilder();

      var taskRepo = _spaceTasksService.GetTaskRepository(space);
      var taskCollection = taskRepo.SpaceTasks;

      // The new task exists only as an object until AddNewJob, so an authorization failure leaves
      // the collection unchanged.
      var job = taskCollection.BuildEmptyJob();

      builder.UpdateFromDto(job, request);

      // Make sure the task is enabled.
      job.Enable();

      // Authorization is checked against the fully built task, so the check can take its
      // configured values into account.
      var authorization = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceTaskResource(space, job), SpecificTaskOperations.TaskCreate, cancellationToken);
      if (!authorization.Succeeded)
        return Challenge(_currentContext);

      // The task is added first, and only then is the created event enqueued.
      taskCollection.AddNewJob(job);

      _eventBusPipe.EnqueueEvent(new TaskCreatedEvent(_currentContext.InitiatorContext, space, job.ID, FSharpOption<ProjectDetails>.Some(new ProjectDetails(job.ProjectPath, validator.ProjectLastModifiedTimestamp))));

      var triggerUrl = BuildJobTriggerUrl(space, job);

      // Unlike ChangeMode, the response uses extended parameter formatting.
      var taskDto = builder.Build(job, null,
          TaskDtoBuilder.ParameterConversationMode.Extended,
          _computationsCollection.GetActiveCountPerEventSource(space.NameNormalized, RunSessionSourceType.NewRegularTask((job.ID))),
          triggerUrl);

      // The Location header is the absolute URL of the Get action for the new ID; if Url is null,
      // Url?.Action yields null and that is passed to BuildAbsoluteUri.
      var taskDetailsLink = UrlBuilderHelper.BuildAbsoluteUri(Request, Url?.Action(nameof(Get), new {id = job.ID })).ToString();
      return Created(taskDetailsLink, taskDto);
    }

    /// <summary>
    /// A new token is generated on every call, so each response carries a freshly signed URL. The
    /// route "space_task_start" is filled with the task ID and the normalized space name, with
    /// spaceName set to null. Example: route URL U and token T give "U/T".
    /// </summary>
    protected virtual string BuildJobTriggerUrl(IServerSpace space, ServerJob job) {
      var token = _taskTriggerTokenSignatureBuilder.GenerateToken(space, job);

      var url = GetUriRouteBuilder().BuildRouteAbsoluteUri(Request, "space_task_start", new {id = job.ID.ToString(), spaceName = (String ) null, space = space.NameNormalized});

      return url + "/" + token;
    }

    /// <summary>
    /// Creates a new UriRouteBuilder around the controller's Url helper on each call; being
    /// virtual, it can be overridden.
    /// </summary>
    protected virtual IUriRouteBuilder GetUriRouteBuilder() {
      return new UriRouteBuilder(Url);
    }

    /// <summary>
    /// Updates an existing task.
    /// </summary>
    /// <param name="id">The ID of the task to be updated.</param>
    /// <param name="request">The new configuration for the task.</param>
    /// <returns>HTTP status code 200 with the updated task.</returns>
    /// <response code="200">OK. The task was updated sucessfully.</response>
    /// <response code="404">Not found. Unable to retrieve the task for update.</response>
    /// <response code="400">Bad request. See response content for more details.</response>
    [HttpPut("{id}")]
    public async Task<IActionResult> Put(string id, [FromBody] TaskUpdateRequestDto request, CancellationToken cancellationToken) {
      // The ID arrives as a string because the route has no guid constraint; it is parsed below.
      var space = _currentContext.Space;
      // The route has no guid constraint, so a malformed id is answered as a task not found.
      if (!Guid.TryParse(id, out var guid))
      {
        throw new ApiNotFoundException($"Task with  id = {id} not found");
      }

      var taskRepo = _spaceTasksService.GetTaskRepository(space);
      var taskCollection = taskRepo.SpaceTasks;
      
      var job = taskCollection.GetJobById(guid).Match(j => j,
          () => { throw new ApiNotFoundException($"Task with  id = {guid} not found"); });

      // TaskModify is required. The TaskChangeProjectFile check never rejects the request by
      // itself: its outcome is passed to ValidateEdit, which decides what the request may change.
      var authorization = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceTaskResource(space, job), SpecificTaskOperations.TaskModify, cancellationToken);
      if (!authorization.Succeeded)
        return Challenge(_currentContext);

      var authorizationChangeProject = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceTaskResource(space, job), SpecificTaskOperations.TaskChangeProjectFile, cancellationToken);

      var agent = _computingAgentResolvingService.ResolveAgent(space);

      // Here validation runs after authorization, the reverse of the order in Post.
      var validator = CreateValidator(agent.FileSystem, _spaceTasksService).ValidateEdit(space, guid, authorizationChangeProject.Succeeded, request);
      if (!validator.IsValid)
        return ErrorResponseBuilder.BadArguments(validator.GetErrors(), "Multiple errors in request");

      var builder = new TaskDtoBuilder();
      // The loaded task is changed in place from the request and then persisted.
      builder.UpdateFromDto(job, request);

      taskCollection.UpdateJob(job);

      // Read back after the update so that the event and the response reflect the stored task; a
      // missing task at this point throws a plain Exception.
      var updatedJob = taskCollection.GetJobById(guid).Match(x => x,
          () => { throw new Exception("Unable to retrieve updated job"); });

      _eventBusPipe.EnqueueEvent(new TaskUpdatedEvent(_currentContext.InitiatorContext, space, updatedJob.ID,FSharpOption<ProjectDetails>.Some(new ProjectDetails(updatedJob.ProjectPath, validator.ProjectLastModifiedTimestamp))));
      
      var triggerUrl = BuildJobTriggerUrl(space, job);

      // Extended parameter formatting, with no project details.
      var taskDto = builder.Build(updatedJob, null,
          TaskDtoBuilder.ParameterConversationMode.Extended,
          _computationsCollection.GetActiveCountPerEventSource(space.NameNormalized, RunSessionSourceType.NewRegularTask((job.ID))),
          triggerUrl);

      return Ok(taskDto);
    }

    /// <summary>
    /// Deletes an existing task.
    /// </summary>
    /// <param name="id">The ID of the task to be deleted.</param>
    /// <returns>HTTP status code 204, also when the task was not found.</returns>
    /// <response code="204">No content. The task was deleted sucessfully.</response>
    [HttpDelete("{id:guid}")]
    public async Task<IActionResult> Delete(Guid id, CancellationToken cancellationToken) {
      // Deletion is idempotent: an unknown ID is answered with 204, and no authorization check
      // takes place for it.
      var space = _currentContext.Space;

      var taskRepo = _spaceTasksService.GetTaskRepository(space);
      var taskCollection = taskRepo.SpaceTasks;

      var maybeTask =  taskCollection.GetJobById(id);
      if (maybeTask.IsSome()) {
        var job = maybeTask.Value;
        
        var authorization = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceTaskResource(space, job), SpecificTaskOperations.TaskDeletion, cancellationToken);
        if (!authorization.Succeeded)
          return Challenge(_currentContext);

        var computingAgent = _computingAgentResolvingService.ResolveAgent(space);
        // The project file's last-modified time is read before the task is removed, so it can go
        // into the deleted event.
        var fileInfo = computingAgent.FileSystem.GetFileInfo(job.ProjectPath);

        var lastModified = FSharpOption<DateTime>.None;

        // The implicit conversion wraps the DateTime as Some; a missing file leaves lastModified
        // as None.
        if (fileInfo.Exists)
          lastModified = fileInfo.LastWriteTimeUtc;

        // The task is removed first, and only then is the deleted event enqueued.
        taskCollection.RemoveJob(job);

        _eventBusPipe.EnqueueEvent(new TaskDeletedEvent(_currentContext.InitiatorContext, space, job.ID, FSharpOption<ProjectDetails>.Some( new ProjectDetails(job.ProjectPath, lastModified))));
        return NoContent();
      }

      return NoContent();
    }


    /// <summary>
    /// When the space has its tasks feature switched off, the caller gets Forbidden with "Tasks are
    /// disabled." in place of the given message; otherwise the base class builds the response.
    /// </summary>
    protected override IActionResult Challenge(ICurrentContext currentContext, string forbiddenMessage) {
      if (!currentContext.Space.SpaceFeatures.Tasks.IsEnabled)
        return ErrorResponseBuilder.Forbidden("Tasks are disabled.");

      return base.Challenge(currentContext, forbiddenMessage);
    }

    /// <summary>
    /// Same feature check as the overload above, for callers that pass no forbidden message.
    /// </summary>
    protected override IActionResult Challenge(ICurrentContext currentContext) {
      if (!currentContext.Space.SpaceFeatures.Tasks.IsEnabled)
        return ErrorResponseBuilder.Forbidden("Tasks are disabled.");

      return base.Challenge(currentContext);
    }
  }
}
