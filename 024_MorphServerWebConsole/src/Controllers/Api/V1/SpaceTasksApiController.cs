/*
 * Serves the HTTP API for the tasks of one space: listing, reading, creating, cloning, editing,
 * enabling or disabling, deleting, and paging through a task's finished-run journal. Every action
 * takes the space from _currentContext and checks the initiator with _authorizationService, either
 * against the whole space or against one task. Actions that change tasks (ChangeMode, Post, Clone,
 * Put, Delete) hold the per-space _tasksLock across their read-modify-write, then enqueue events
 * on _eventBusPipe. When the space's task groups differ afterwards, they also enqueue a groups
 * event. Task responses come from TaskDtoBuilder, which combines the stored job, project details
 * from the computing agent, trigger records, the active-run count and a signed trigger URL. A few
 * legacy endpoints only return a fixed error, and both Challenge overrides answer Forbidden while
 * the space's tasks feature is off.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1;
using Morph.Server.Dto.V1.Journal;
using Morph.Server.Dto.V1.Journal.Filters;
using Morph.Server.Dto.V1.Projects;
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
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Extensions;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using Morph.Server.WebConsole.Validators.VLatest;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
  /// <summary>
  /// The {spaceid} route value is not a parameter of any action; each action reads the space from
  /// _currentContext instead.
  /// </summary>
  [Route("api/v1/space/{spaceid}/tasks")]
  [ServiceFilter(typeof(ForbidLegacyClientsAccessAttribute))]
  [TrackRecentSection(TrackedFeature.Tasks)]
  public class SpaceTasksApiController : FeatureBaseApiController
  {
    /// <summary>
    /// Per-request context that supplies both the target space and the initiator passed to every
    /// authorization check and event.
    /// </summary>
    private readonly ICurrentContext _currentContext;
    private readonly IAuthorizationService _authorizationService;
    /// <summary>
    /// Used only by BuildJobTriggerUrl to sign the external start link of a task.
    /// </summary>
    private readonly ITaskTriggerTokenSignatureBuilder _taskTriggerTokenSignatureBuilder;

    /// <summary>
    /// Resolves the computing agent for a space; its MorphProjectServices reads project details and
    /// its FileSystem reads project file info and feeds the validator.
    /// </summary>
    private readonly IComputingAgentResolvingService _computingAgentResolvingService;
    private readonly IActionsJournalService _actionsJournalService;
    /// <summary>
    /// Receives created, updated, enabled, disabled, deleted and group-change events; events are
    /// enqueued only after the repository has been changed.
    /// </summary>
    private readonly IEventBusPipe<SpaceTasksApiController> _eventBusPipe;
    /// <summary>
    /// Supplies the number of active runs for a task, always queried with
    /// RunSessionSourceType.NewRegularTask(task id) within the space's normalized name.
    /// </summary>
    private readonly IComputationsCollection _computationsCollection;
    /// <summary>
    /// Source of both the plain task repository (GetTaskRepository) and the composed feature, which
    /// adds the TriggersCoordinator to the repository.
    /// </summary>
    private readonly ISpaceTasksService _spaceTasksService;
    private readonly DtoBuilders.V1.Triggers.ITriggerDtoMapper _triggerDtoMapper;
    /// <summary>
    /// Per-space lock taken with using(await LockAsync(...)), so it is released when the block
    /// exits, including by return or exception.
    /// </summary>
    private readonly ITasksLock _tasksLock;

    /// <summary>
    /// Stores the injected services without checking them for null.
    /// </summary>
    public SpaceTasksApiController(ICurrentContext currentContext,
                                   IAuthorizationService authorizationService,
                                   ITaskTriggerTokenSignatureBuilder taskTriggerTokenSignatureBuilder,
                                   IComputingAgentResolvingService computingAgentResolvingService,
                                   IActionsJournalService actionsJournalService,
                                   IEventBusPipe<SpaceTasksApiController> eventBusPipe,
                                   IComputationsCollection computationsCollection,
                                   ISpaceTasksService spaceTasksService,
                                   DtoBuilders.V1.Triggers.ITriggerDtoMapper triggerDtoMapper,
                                   ITasksLock tasksLock)
    {
      _currentContext = currentContext;
      _authorizationService = authorizationService;
      _taskTriggerTokenSignatureBuilder = taskTriggerTokenSignatureBuilder;
      _computingAgentResolvingService = computingAgentResolvingService;
      _actionsJournalService = actionsJournalService;
      _eventBusPipe = eventBusPipe;
      _computationsCollection = computationsCollection;
      _spaceTasksService = spaceTasksService;
      _triggerDtoMapper = triggerDtoMapper;
      _tasksLock = tasksLock;
    }

    /// <summary>
    /// Lists all tasks of the space with their triggers and active-run counts, plus the task
    /// groups; it reads without taking _tasksLock.
    /// </summary>
    [HttpGet]
    [AllowNoLicenceAccess]
    [ResponseCache(Location = ResponseCacheLocation.None, NoStore = true)]
    [EnableCors("RunTasks")]
    public async Task<IActionResult> ListTasks(CancellationToken cancellationToken)
    {
      var space = this._currentContext.Space;

      var authorizeResult = await this._authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                                                                            new SpaceResource(space),
                                                                            TasksOperations.TasksList,
                                                                            cancellationToken);
      // A failed check goes through the Challenge override, which answers "Tasks are disabled."
      // first if the feature is off.
      if (!authorizeResult.Succeeded)
      {
        return Challenge(this._currentContext, "Tasks listing is forbidden.");
      }

      // Tasks, groups and triggers all come from the same composed feature, so they describe the
      // same space.
      var featureRepo = _spaceTasksService.GetComposedServerTaskFeature(space);
      // Tasks and groups are read in a single call rather than by two separate reads.
      var (tasks, groups) = featureRepo.ServerTasksRepository.SpaceTasks.GetTasksAndGroups();

      TasksListDto listDto;


      // All triggers of the space are fetched once into a dictionary keyed by trigger id, instead
      // of one fetch per task.
      var triggersDict = await featureRepo.TriggersCoordinator.GetAll();

      listDto = new TasksListDto();
      foreach (var task in tasks)
      {
        // Trigger ids with no entry in the dictionary map to null and are dropped by the Where;
        // for TriggersIds [a, b] with only a known, the task gets one trigger model.
        TriggerDataModel[] triggerDataModels = task.TriggersIds.Select(x =>
                                                                      {
                                                                        if (triggersDict.TryGetValue(x, out var ret))
                                                                        {
                                                                          return (ret);
                                                                        }

                                                                        return null;
                                                                      })
                                                   .Where(x => x != null)
                                                   .ToArray();

        listDto.Values.Add(TaskShortDtoBuilder.ToDto(this._triggerDtoMapper,
                                                     task,
                                                     _computationsCollection.GetActiveCountPerEventSource(
                                                       space.NameNormalized, RunSessionSourceType.NewRegularTask(task.ID)),
                                                     triggerDataModels));
      }

      // Groups are mapped on their own with TaskGroupsDtoMapper.ToItemDto, independent of the task
      // loop.
      listDto.Groups = groups.Groups.Select(TaskGroupsDtoMapper.ToItemDto)
                             .ToList();

      return this.Ok(listDto);
    }


    /// <summary>
    /// Returns details of an arbitrary project file named in the body; it requires the same
    /// TasksList permission as listing tasks.
    /// </summary>
    [HttpPost("GetProjectInfo")]
    [AllowNoLicenceAccess]
    public async Task<IActionResult> GetProjectInfo([FromBody] GetMorphProjectInfoRequestDto requestDto,
                                                    CancellationToken cancellationToken)
    {
      var space = this._currentContext.Space;

      var authorizeResult = await this._authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                                                                            new SpaceResource(space),
                                                                            TasksOperations.TasksList,
                                                                            cancellationToken);
      if (!authorizeResult.Succeeded)
      {
        return Challenge(this._currentContext, "Tasks listing is forbidden.");
      }

      // Resolving the agent sits outside the try, so a failure here propagates instead of going
      // through MapException.
      var agent = this._computingAgentResolvingService.ResolveAgent(space);
      try
      {
        // Parameters are not filtered (IncludeAll), and no second string option is passed.
        var details = await agent.MorphProjectServices.GetProjectDetailsAsync(requestDto.ProjectFilePath, FSharpOption<string>.None, ParameterFilter.IncludeAll);

        return Ok(MorphProjectInfoDtoBuilder.ToDto(details));
      }
      catch (Exception exception)
      {
        // Any exception from reading the project is turned into a response by
        // MorphProjectInfoDtoBuilder.MapException rather than rethrown.
        return MorphProjectInfoDtoBuilder.MapException(exception);
      }
    }

    /// <summary>
    /// Returns one task in full; mode selects how project parameters are converted, and only the
    /// exact string "extended" picks Extended while any other value, including "Extended", gives
    /// Legacy.
    /// </summary>
    [HttpGet("{id:guid}")]
    [AllowNoLicenceAccess]
    [ResponseCache(Location = ResponseCacheLocation.None, NoStore = true)]
    [EnableCors("RunTasks")]
    public async Task<IActionResult> Get(System.Guid id, CancellationToken cancellationToken, [FromQuery] string mode = "legacy")
    {
      var space = this._currentContext.Space;

      var authorizeResult = await this._authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                                                                            new SpaceResource(space),
                                                                            TasksOperations.TasksList,
                                                                            cancellationToken);
      if (!authorizeResult.Succeeded)
      {
        return Challenge(this._currentContext, "Task reading is forbidden.");
      }

      var feature = _spaceTasksService.GetComposedServerTaskFeature(space);

      // The none branch of Match throws, so an unknown id ends as ApiNotFoundException instead of
      // returning a value.
      var job = _spaceTasksService.GetTaskRepository(space).SpaceTasks.GetJobById(id)
                                  .Match(j => j,
                                         () =>
                                         {
                                           throw new ApiNotFoundException($"Task with  id = {id} not found");
                                         });


      // Project details start as None and stay None if the agent cannot be reached or the project
      // cannot be read; the task is still returned.
      FSharpOption<MorphProjectDetails> projectDetails = FSharpOption<MorphProjectDetails>.None;
      try
      {
        var agent = _computingAgentResolvingService.ResolveAgent(space);
        // SomeIfNotNull turns a null result into None, so the builder never receives Some(null).
        projectDetails = (await agent.MorphProjectServices.GetProjectDetailsAsync(job.ProjectPath, FSharpOption<string>.None, ParameterFilter.IncludeAll))
                              .SomeIfNotNull();
      }
      catch (Exception)
      {
      }

      // The trigger URL carries a token generated on each call, and the triggers are fetched only
      // for this job's TriggersIds.
      var jobTriggerUrl = BuildJobTriggerUrl(space, job);
      var triggers = await feature.TriggersCoordinator.GetMany(job.TriggersIds);

      var dtoBuilder = new TaskDtoBuilder();
      var taskDto = dtoBuilder.Build(this._triggerDtoMapper,
                                     job,
                                     projectDetails,
                                     mode == "extended"
                                       ? TaskDtoBuilder.ParameterConversationMode.Extended
                                       : TaskDtoBuilder.ParameterConversationMode.Legacy,
                                     _computationsCollection.GetActiveCountPerEventSource(space.NameNormalized, RunSessionSourceType.NewRegularTask(job.ID)), jobTriggerUrl, triggers);

      return this.Ok(taskDto);
    }

    /// <summary>
    /// Enables or disables one task under the space lock; the job is looked up before
    /// authorization, so an unknown id gives not found even to a caller without rights.
    /// </summary>
    [HttpPost("{id}/changeMode")]
    public async Task<IActionResult> ChangeMode(System.Guid id, [FromBody] TaskChangeModeRequestDto request, CancellationToken cancellationToken)
    {
      var space = this._currentContext.Space;

      using (await this._tasksLock.LockAsync(space, cancellationToken))
      {
        var job = this._spaceTasksService.GetTaskRepository(space).SpaceTasks.GetJobById(id)
                      .Match(j => j,
                             () =>
                             {
                               throw new ApiNotFoundException($"Task with  id = {id} not found");
                             });


        // Authorization targets the specific job, so it runs only after the job was found.
        var authorizeResult = await this._authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                                                                              new SpaceTaskResource(space, job),
                                                                              SpecificTaskOperations.TaskEnableDisable,
                                                                              cancellationToken);
        if (!authorizeResult.Succeeded)
        {
          return Challenge(this._currentContext);
        }

        // The two branches are exclusive, so at most one of these flags becomes true; a null
        // TaskEnabled leaves both false.
        var disabledFlagChanged = false;
        var enabledFlagChanged = false;
        if (request.TaskEnabled.HasValue)
        {
          // The change happens only when the request differs from the current state: true on a
          // disabled job enables it, false on an enabled job disables it.
          if (request.TaskEnabled.Value && job.IsDisabled)
          {
            job.Enable();
            enabledFlagChanged = true;
          }
          else if (!request.TaskEnabled.Value && !job.IsDisabled)

          {
            job.Disable();
            disabledFlagChanged = true;
          }
        }
        var collection = this._spaceTasksService.GetTaskRepository(space).SpaceTasks;
        // With no change (null flag, or job already in the requested state) nothing is stored or
        // enqueued and the request ends in the Conflict below.
        if (disabledFlagChanged || enabledFlagChanged)

        {
          // The job is persisted before it is read back, so updatedJob reflects the stored state.
          collection.UpdateJob(job);

          // Unlike Post and Put, no project timestamp is looked up here; the event carries None.
          var projectDetails = new ProjectDetails(job.ProjectPath, FSharpOption<DateTime>.None);
          var updatedJob = collection.GetJobById(id);

          if (disabledFlagChanged)

          {
            this._eventBusPipe.EnqueueEvent(new TaskDisabledEvent(_currentContext.InitiatorContext,
                                                                  space,
                                                                  id,
                                                                  projectDetails));
          }

          if (enabledFlagChanged)


          {
            this._eventBusPipe.EnqueueEvent(new TaskEnabledEvent(_currentContext.InitiatorContext,
                                                                 space,
                                                                 id,
                                                                 projectDetails));
          }
          var jobTriggerUrl = BuildJobTriggerUrl(space, job);
          var triggers = await _spaceTasksService.GetComposedServerTaskFeature(space).TriggersCoordinator.GetMany(job.TriggersIds);

          var dtoBuilder = new TaskDtoBuilder();
          // The null passed for project details is how an F# option's None is represented, and
          // parameters use Legacy mode; updatedJob.Value assumes the job is still present after
          // UpdateJob.
          var taskDto = dtoBuilder.Build(this._triggerDtoMapper, updatedJob.Value, null,
                                         TaskDtoBuilder.ParameterConversationMode.Legacy,
                                         _computationsCollection.GetActiveCountPerEventSource(space.NameNormalized, RunSessionSourceType.NewRegularTask(job.ID)), jobTriggerUrl, triggers);

          return this.Ok(taskDto);
        }

        // Reached only when no flag changed, e.g. TaskEnabled = false on a job that is already
        // disabled.
        return ErrorResponseBuilder.Conflict("Task already in specified state");
      }
    }

    /// <summary>
    /// Kept only as a route; it always returns the same general error and performs no
    /// authorization.
    /// </summary>
    [HttpDelete("{id}/errors")]
    public IActionResult DismissErrors(System.Guid id)
    {
      return ErrorResponseBuilder.GeneralError("Feature excluded since v5.0");
    }

    /// <summary>
    /// Pages through finished runs of one task; direction defaults to NEXT, maxItems to 50 (ushort,
    /// so 0 to 65535), and an absent continuationToken segment binds as null.
    /// </summary>
    [HttpGet("{id:guid}/workflows/journal/all/{direction}/{continuationToken?}")]
    public async Task<IActionResult> GetFinishedRuns(System.Guid id,
                                                     CancellationToken cancellationToken,
                                                     [FromServices] IWorkflowsJournalRecordsFetcher journalRecordsFetcher,
                                                     [FromServices] IWorkflowsJournalQueryBuilder journalQueryBuilder,
                                                     [FromRoute] string continuationToken,
                                                     [FromRoute] NavigationDirectionDto direction = NavigationDirectionDto.NEXT,
                                                     [FromQuery] ushort maxItems = 50)
    {
      IServerSpace space = this._currentContext.Space;
      // The job is looked up before authorization, so an unknown id yields not found regardless of
      // rights.
      var job = this._spaceTasksService.GetTaskRepository(space).SpaceTasks.GetJobById(id)
                    .Match(j => j,
                           () =>
                           {
                             throw new ApiNotFoundException($"Task with  id = {id} not found");
                           });
      var authorizeResult = await this._authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                                                                            new SpaceTaskResource(space, job),
                                                                            SpecificTaskOperations.TaskJournalView,
                                                                            cancellationToken);
      if (!authorizeResult.Succeeded)
      {
        return Challenge(this._currentContext, "Getting a task journal is forbidden.");
      }

      // A null filter set means the query is limited only to this space and task id.
      var filter = JournalFiltersMapper.MapFinishedWorkflowsSpaceTaskFilter(space.Name, job.ID, null);
      // The builder is configured through chained calls and only then built; the fetcher returns
      // its result unchanged to the client.
      journalQueryBuilder.WithFilter(filter)
                         .WithMaxItems(maxItems)
                         .WithContinuationToken(continuationToken)
                         .WithDirection(direction);

      var query = journalQueryBuilder.Build();

      var fetchResult = await journalRecordsFetcher.FetchData(query, cancellationToken);
      return this.Ok(fetchResult);
    }

    /// <summary>
    /// Same paging as GetFinishedRuns, but the body's filter set further narrows the finished runs
    /// of this task.
    /// </summary>
    [HttpPost("{id:guid}/workflows/journal/filter/{direction}/{continuationToken?}")]
    public async Task<IActionResult> FilterFinishedRuns(System.Guid id,
                                                        CancellationToken cancellationToken,
                                                        [FromServices] IWorkflowsJournalRecordsFetcher journalRecordsFetcher,
                                                        [FromServices] IWorkflowsJournalQueryBuilder journalQueryBuilder,
                                                        [FromBody] FinishedWorkflowsFilterSetDto requestDto,
                                                        [FromRoute] string continuationToken,
                                                        [FromRoute] NavigationDirectionDto direction = NavigationDirectionDto.NEXT,
                                                        [FromQuery] ushort maxItems = 50)
    {
      IServerSpace space = this._currentContext.Space;
      var job = this._spaceTasksService.GetTaskRepository(space).SpaceTasks.GetJobById(id)
                    .Match(j => j,
                           () =>
                           {
                             throw new ApiNotFoundException($"Task with  id = {id} not found");
                           });

      var authorizeResult = await this._authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                                                                            new SpaceTaskResource(space, job),
                                                                            SpecificTaskOperations.TaskJournalView,
                                                                            cancellationToken);
      if (!authorizeResult.Succeeded)
      {
        return Challenge(this._currentContext, "Getting a task journal is forbidden.");
      }

      // The request's filter set is combined with the space name and task id by the mapper, so a
      // body cannot widen the query to other tasks.
      var filter = JournalFiltersMapper.MapFinishedWorkflowsSpaceTaskFilter(space.Name, job.ID, requestDto);

      journalQueryBuilder.WithFilter(filter)
                         .WithMaxItems(maxItems)
                         .WithContinuationToken(continuationToken)
                         .WithDirection(direction);

      var query = journalQueryBuilder.Build();

      var fetchResult = await journalRecordsFetcher.FetchData(query, cancellationToken);
      return this.Ok(fetchResult);
    }

    /// <summary>
    /// Kept only as a route; id, fields and token are ignored and a fixed general error is
    /// returned.
    /// </summary>
    [HttpGet("{id}/log")]
    [AllowNoLicenceAccess]
    [ResponseCache(Location = ResponseCacheLocation.None, NoStore = true)]
    [EnableCors("RunTasks")]
    public IActionResult GetLog(string id, string fields, string token)
    {
      return ErrorResponseBuilder.GeneralError("Feature excluded since v5.0");
    }

    /// <summary>
    /// Always returns a "Feature disabled." error without touching any log.
    /// </summary>
    [HttpDelete("{id}/log")]
    public IActionResult DropLog(string id)
    {
      return ErrorResponseBuilder.GeneralError("Feature disabled.");
    }

    /// <summary>
    /// Virtual, so a derived controller can return a different TaskEditValidator; the validator
    /// reads the agent's file system and the task service.
    /// </summary>
    protected virtual TaskEditValidator CreateValidator(IAgentFileSystem agentFileSystem,
                                                        ISpaceTasksService spaceTasksService)
    {
      return new TaskEditValidator(agentFileSystem, spaceTasksService);
    }

    /// <summary>
    /// Creates a task: validation runs before the lock, while building, authorizing, storing,
    /// events and the response run inside it.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Post([FromBody] TaskUpdateRequestDto request, CancellationToken cancellationToken)
    {
      var space = this._currentContext.Space;


      var agent = this._computingAgentResolvingService.ResolveAgent(space);

      // Validation needs the agent's file system, so the agent is resolved first; an invalid
      // request returns BadArguments with every collected error.
      var validator = await CreateValidator(agent.FileSystem, this._spaceTasksService).ValidateCreateAsync(request);
      if (!validator.IsValid)
      {
        return ErrorResponseBuilder.BadArguments(validator.GetErrors(), "Multiple errors in request");
      }


      using (await this._tasksLock.LockAsync(space, cancellationToken))
      {
        var builder = new TaskDtoBuilder();

        var feature = _spaceTasksService.GetComposedServerTaskFeature(space);

        // Groups are captured before the job is added, so the comparison after AddNewJob reveals
        // groups created or changed by the new task.
        var originalGroups = feature.ServerTasksRepository.SpaceTasks.SpaceTaskGroups;
        var spaceTasks = feature.ServerTasksRepository.SpaceTasks;

        // The job is fully populated from the request before authorization, so the check sees the
        // job as it would be stored; on failure nothing has been added.
        var job = spaceTasks.BuildEmptyJob();
        builder.UpdateFromDto(job, request);
        // task is always created in enabled state
        job.Enable();

        // authorize
        var authorizeResult = await this._authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                                                                              new SpaceTaskResource(space, job),
                                                                              SpecificTaskOperations.TaskCreate,
                                                                              cancellationToken);
        if (!authorizeResult.Succeeded)
        {
          return Challenge(this._currentContext);
        }


        spaceTasks.AddNewJob(job);

        // The event's project timestamp comes from the validator, which already read it during
        // validation.
        this._eventBusPipe.EnqueueEvent(new TaskCreatedEvent(_currentContext.InitiatorContext,
                                                             space,
                                                             job.ID,
                                                             new ProjectDetails(job.ProjectPath, validator.ProjectLastModifiedTimestamp)));


        var finalGroups = feature.ServerTasksRepository.SpaceTasks.SpaceTaskGroups;
        // The groups event is sent only when the snapshot before the change and the groups
        // afterwards are not IsTheSame.
        if (!originalGroups.IsTheSame(finalGroups))
        {
          this._eventBusPipe.EnqueueEvent(new TaskGroupsMultipleChangesEvent(_currentContext.InitiatorContext,
                                                                             space,
                                                                             finalGroups));
        }

        // Project details are read after the job is stored; if they fail, the task stays created
        // and the response omits them.
        FSharpOption<MorphProjectDetails> projectDetails = FSharpOption<MorphProjectDetails>.None;
        try
        {
          projectDetails = (await agent.MorphProjectServices.GetProjectDetailsAsync(job.ProjectPath, FSharpOption<string>.None, ParameterFilter.IncludeAll))
                                .SomeIfNotNull();
        }
        catch (Exception)
        {
        }

        var jobTriggerUrl = BuildJobTriggerUrl(space, job);
        var triggers = await feature.TriggersCoordinator.GetMany(job.TriggersIds);

        var taskDto = builder.Build(this._triggerDtoMapper, job, projectDetails, TaskDtoBuilder.ParameterConversationMode.Extended,
                                    _computationsCollection.GetActiveCountPerEventSource(space.NameNormalized, RunSessionSourceType.NewRegularTask(job.ID)), jobTriggerUrl, triggers);


        // The Location header is the absolute URI of the Get action for the new id, returned with
        // 201 Created.
        var location = UrlBuilderHelper.BuildAbsoluteUri(this.Request, this.Url?.Action(nameof(this.Get), new { id = job.ID })).ToString();

        return this.Created(location, taskDto);
      }
    }

    /// <summary>
    /// Copies an existing task into a new one; authorization for TaskCreate runs before the lock
    /// against a resource with no specific job.
    /// </summary>
    [HttpPost("{id:guid}/clone")]
    public async Task<IActionResult> Clone(System.Guid id, [FromBody] TaskCloneRequestDto request, CancellationToken cancellationToken)
    {
      var space = this._currentContext.Space;

      // authorize
      var authorizeResult = await this._authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                                                                            new SpaceTaskResource(space, null),
                                                                            SpecificTaskOperations.TaskCreate,
                                                                            cancellationToken);
      if (!authorizeResult.Succeeded)
      {
        return Challenge(this._currentContext);
      }


      using (await this._tasksLock.LockAsync(space, cancellationToken))
      {
        // get task to clone from
        var feature = this._spaceTasksService.GetComposedServerTaskFeature(space);
        var spaceTasks = feature.ServerTasksRepository.SpaceTasks;

        // BuildFromTemplate yields None when the source id is unknown, which becomes not found;
        // IncludeSchedule is passed through to decide whether the schedule is copied.
        var builtFromTemplate = spaceTasks.BuildFromTemplate(id, request.IncludeSchedule);
        if (builtFromTemplate.IsNone())
        {
          throw new ApiNotFoundException($"Task with id = {id} not found");
        }

        var newJob = builtFromTemplate.Value;

        // The new job is stored before its triggers are configured, and configuration uses
        // CancellationToken.None, so a cancelled request does not stop it midway.
        spaceTasks.AddNewJob(newJob);

        await feature.TriggersCoordinator.ConfigureMany(newJob, newJob.GetAllTriggers(), CancellationToken.None);

        var projectDetails = FSharpOption<MorphProjectDetails>.None;
        var projectLastWriteTimeUtc = FSharpOption<DateTime>.None;
        // Project details and file timestamp share one try: if reading details throws, the file
        // info is skipped too and the timestamp stays None.
        try
        {
          var agent = this._computingAgentResolvingService.ResolveAgent(space);

          projectDetails = (await agent.MorphProjectServices.GetProjectDetailsAsync(newJob.ProjectPath, FSharpOption<string>.None, ParameterFilter.IncludeAll))
                                .SomeIfNotNull();

          var projectFileInfo = await agent.FileSystem.GetFileInfoAsync(newJob.ProjectPath);
          projectLastWriteTimeUtc = FSharpOption<DateTime>.None;
          // A missing project file leaves the timestamp None instead of failing the clone.
          if (projectFileInfo.Exists)
          {
            projectLastWriteTimeUtc = projectFileInfo.LastWriteTimeUtc;
          }
        }
        catch (Exception)
        {
        }


        // The created event is enqueued after storing and trigger setup; no groups event is sent
        // here, unlike Post.
        this._eventBusPipe.EnqueueEvent(new TaskCreatedEvent(_currentContext.InitiatorContext,
                                                             space,
                                                             newJob.ID,
                                                             new ProjectDetails(newJob.ProjectPath, projectLastWriteTimeUtc)));

        var triggers = await feature.TriggersCoordinator.GetMany(newJob.TriggersIds);

        var builder = new TaskDtoBuilder();
        // Location is passed as a Uri here, while Post passes a string.
        var location = UrlBuilderHelper.BuildAbsoluteUri(this.Request, this.Url?.Action(nameof(this.Get), new { id = newJob.ID }));
        var taskDto = builder.Build(this._triggerDtoMapper, newJob, projectDetails, TaskDtoBuilder.ParameterConversationMode.Extended,
                                    _computationsCollection.GetActiveCountPerEventSource(space.NameNormalized, RunSessionSourceType.NewRegularTask(newJob.ID)),
                                    BuildJobTriggerUrl(space, newJob), triggers);

        return this.Created(location, taskDto);
      }
    }

    /// <summary>
    /// Builds the public start URL of a task: the absolute URI of route "space_task_start" with the
    /// task id, an empty project and the space's normalized name, followed by a slash and the
    /// signed token.
    /// </summary>
    protected virtual string BuildJobTriggerUrl(IServerSpace space, ServerJob job)
    {
      // generate job token for external trigger
      var jobToken = this._taskTriggerTokenSignatureBuilder.GenerateToken(space, job);
      // get job url
      var url = this.GetUriRouteBuilder().BuildRouteAbsoluteUri(
                  Request,
                  "space_task_start",
                  new
                  {
                    id = job.ID.ToString(),
                    project = "",
                    spaceName = space.NameNormalized
                  })
                + $"/{jobToken}";
      return url;
    }

    /// <summary>
    /// Creates a new route builder over this request's Url helper on each call; virtual so a
    /// derived controller can supply another builder.
    /// </summary>
    protected virtual IUriRouteBuilder GetUriRouteBuilder()
    {
      return new UriRouteBuilder(this.Url);
    }

    [HttpPut("{id}")]
    public async Task<IActionResult> Put(string id, [FromBody] TaskUpdateRequestDto request, CancellationToken cancellationToken)
    {
      // Edits a task; lookup, authorization and validation happen before the lock, and the stored
      // job is changed only inside it.
      var space = this._currentContext.Space;

      // The route has no guid constraint, so a malformed id is answered as a task not found.
      if (!System.Guid.TryParse(id, out var guid))
      {
        throw new ApiNotFoundException($"Task with  id = {id} not found");
      }

      var spaceTasks = _spaceTasksService.GetTaskRepository(space).SpaceTasks;
      var job = spaceTasks.GetJobById(guid).Match(j => j,
                                                  () =>
                                                  {
                                                    throw new ApiNotFoundException($"Task with  id = {guid} not found");
                                                  });

      // TaskModify must succeed or the request ends in Challenge.
      var authorizeResult = await this._authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                                                                            new SpaceTaskResource(space, job),
                                                                            SpecificTaskOperations.TaskModify,
                                                                            cancellationToken);
      if (!authorizeResult.Succeeded)
      {
        return Challenge(this._currentContext);
      }

      // The TaskChangeProjectFile result never rejects the request here; only its Succeeded flag
      // is handed to ValidateEditAsync.
      var changeProjectFileAssertionResult = await this._authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                                                                                             new SpaceTaskResource(space, job),
                                                                                             SpecificTaskOperations.TaskChangeProjectFile,
                                                                                             cancellationToken);


      var agent = this._computingAgentResolvingService.ResolveAgent(space);


      // ensure model state is valid
      var validator = await CreateValidator(agent.FileSystem, this._spaceTasksService)
                          .ValidateEditAsync(space, guid, changeProjectFileAssertionResult.Succeeded, request);

      // Invalid input returns BadArguments with all collected errors before the lock is taken, so
      // nothing has been changed.
      if (!validator.IsValid)
      {
        return ErrorResponseBuilder.BadArguments(validator.GetErrors(), "Multiple errors in request");
      }


      // Validation and authorization run outside the lock. The job is fetched again inside the
      // lock before it is mutated, and the job is read again after UpdateJob so the response and
      // event reflect what was stored.
      using (await this._tasksLock.LockAsync(space, cancellationToken))
      {
        // Groups are snapshotted inside the lock, right before the update, so the later comparison
        // reflects only this edit.
        var feature = _spaceTasksService.GetComposedServerTaskFeature(space);

        var originalGroups = feature.ServerTasksRepository.SpaceTasks.SpaceTaskGroups;

        // If the task was deleted after validation, this second lookup throws not found instead of
        // updating a missing job.
        job = spaceTasks.GetJobById(guid).Match(j => j,
                                                () =>
                                                {
                                                  throw new ApiNotFoundException($"Task with  id = {guid} not found");
                                                });

        var builder = new TaskDtoBuilder();
        builder.UpdateFromDto(job, request);
        spaceTasks.UpdateJob(job);

        // A job missing right after UpdateJob is not expected and ends in a plain Exception rather
        // than not found.
        var updatedJob = spaceTasks.GetJobById(guid).Match(x => x, () =>
                                                                   {
                                                                     throw new Exception("Unable to retrieve updated job");
                                                                   });
        // The event uses the stored job's id and project path, with the project timestamp read by
        // the validator.
        this._eventBusPipe.EnqueueEvent(new TaskUpdatedEvent(_currentContext.InitiatorContext,
                                                             space,
                                                             updatedJob.ID,
                                                             new ProjectDetails(updatedJob.ProjectPath, validator.ProjectLastModifiedTimestamp)));

        var finalGroups = feature.ServerTasksRepository.SpaceTasks.SpaceTaskGroups;
        if (!originalGroups.IsTheSame(finalGroups))
        {
          this._eventBusPipe.EnqueueEvent(new TaskGroupsMultipleChangesEvent(_currentContext.InitiatorContext,
                                                                             space,
                                                                             finalGroups));
        }

        // The trigger URL and trigger list come from the edited job object, while the response
        // body is built from updatedJob.
        var jobTriggerUrl = BuildJobTriggerUrl(space, job);
        var triggers = await feature.TriggersCoordinator.GetMany(job.TriggersIds);

        // Project details are best effort; if reading fails, the task is still saved and the
        // response is built with None.
        FSharpOption<MorphProjectDetails> projectDetails = FSharpOption<MorphProjectDetails>.None;
        try
        {
          projectDetails = (await agent.MorphProjectServices.GetProjectDetailsAsync(job.ProjectPath, FSharpOption<string>.None, ParameterFilter.IncludeAll))
                                .SomeIfNotNull();
        }
        catch (Exception)
        {
        }

        var taskDto = builder.Build(this._triggerDtoMapper, updatedJob, projectDetails, TaskDtoBuilder.ParameterConversationMode.Extended,
                                    _computationsCollection.GetActiveCountPerEventSource(space.NameNormalized, RunSessionSourceType.NewRegularTask(job.ID)), jobTriggerUrl, triggers);
        return this.Ok(taskDto);
      }
    }

    /// <summary>
    /// Deletes a task under the space lock; an unknown id also returns 204 without authorization,
    /// so deleting twice gives the same answer.
    /// </summary>
    [HttpDelete("{id:guid}")]
    public async Task<IActionResult> Delete(System.Guid id, CancellationToken cancellationToken)
    {
      var space = this._currentContext.Space;

      using (await this._tasksLock.LockAsync(space, cancellationToken))
      {
        var feature = _spaceTasksService.GetComposedServerTaskFeature(space);
        var spaceTasks = feature.ServerTasksRepository.SpaceTasks;

        var jobResult = spaceTasks.GetJobById(id);
        if (jobResult.IsSome())
        {
          var job = jobResult.Value;
          var authorizeResult = await this._authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                                                                                new SpaceTaskResource(space, job),
                                                                                SpecificTaskOperations.TaskDeletion,
                                                                                cancellationToken);
          if (!authorizeResult.Succeeded)
          {
            return Challenge(this._currentContext);
          }

          // The group snapshot is taken before any trigger or job is removed, so the comparison
          // below reflects this deletion.
          var originalGroups = feature.ServerTasksRepository.SpaceTasks.SpaceTaskGroups;

          var agent = this._computingAgentResolvingService.ResolveAgent(space);
          // File info is read outside any try, so a failure here propagates before any trigger or
          // the job is removed.
          var projectFileInfo = await agent.FileSystem.GetFileInfoAsync(job.ProjectPath);
          var projectLastWriteTimeUtc = FSharpOption<DateTime>.None;
          if (projectFileInfo.Exists)
          {
            projectLastWriteTimeUtc = projectFileInfo.LastWriteTimeUtc;
          }


          // Triggers are removed one by one before the job; if a removal throws, RemoveJob is
          // skipped and triggers already removed stay removed.
          foreach (var triggerId in job.TriggersIds)
          {
            await feature.TriggersCoordinator.Remove(job, triggerId);
          }

          spaceTasks.RemoveJob(job);


          // The event carries the project timestamp read before deletion, or None when the project
          // file no longer exists.
          this._eventBusPipe.EnqueueEvent(new TaskDeletedEvent(_currentContext.InitiatorContext,
                                                               space,
                                                               job.ID,
                                                               new ProjectDetails(job.ProjectPath, projectLastWriteTimeUtc)));

          var finalGroups = feature.ServerTasksRepository.SpaceTasks.SpaceTaskGroups;
          if (!originalGroups.IsTheSame(finalGroups))
          {
            this._eventBusPipe.EnqueueEvent(new TaskGroupsMultipleChangesEvent(_currentContext.InitiatorContext,
                                                                               space,
                                                                               finalGroups));
          }
          // Both paths return 204 No Content; only a found and authorized job causes removal and
          // events.
          return this.NoContent();
        }

        return this.NoContent();
      }
    }


    /// <summary>
    /// Called after a failed authorization; while the space's tasks feature is off, it returns
    /// Forbidden "Tasks are disabled." instead of the base response and its message.
    /// </summary>
    protected override IActionResult Challenge(ICurrentContext currentContext, string forbiddenMessage)
    {
      if (!currentContext.Space.SpaceFeatures.Tasks.IsEnabled)
      {
        return ErrorResponseBuilder.Forbidden("Tasks are disabled.");
      }

      return base.Challenge(currentContext, forbiddenMessage);
    }

    /// <summary>
    /// Same feature check as the overload with a message, for callers that pass no forbidden
    /// message.
    /// </summary>
    protected override IActionResult Challenge(ICurrentContext currentContext)
    {
      if (!currentContext.Space.SpaceFeatures.Tasks.IsEnabled)
      {
        return ErrorResponseBuilder.Forbidden("Tasks are disabled.");
      }

      return base.Challenge(currentContext);
    }
  }
}
