/*
 * Serves HTTP endpoints for one task's triggers in the current space: read one trigger, reset it,
 * retry it, create one, patch one and delete one. Every action first gets the space's composed
 * task feature and loads the job by id, answering not found if it is absent. It then authorizes
 * the TaskTriggerManage operation against that job, and only after that touches the triggers
 * coordinator. Create, patch and delete hold the per-space tasks lock while they change the
 * coordinator, write the job back with UpdateJob and enqueue an event. Trigger ids from the route
 * are always combined with the task id before any lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.WebConsole.DtoBuilders.V1.Triggers;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
  /// <summary>
  /// Controller for working with triggers of some Task
  /// </summary>
  [Route("api/v1/space/{spaceid}/tasks/{taskId:guid}/triggers")]
  [TrackRecentSection(Server.BusinessLogic.Services.UsageTracker.TrackedFeature.Tasks)]
  [ServiceFilter(typeof(ForbidLegacyClientsAccessAttribute))]
  public class SpaceTaskTriggersApiController : FeatureBaseApiController
  {
    private readonly ICurrentContext _currentContext;
    private readonly IAuthorizationService _authorizationService;
    /// <summary>
    /// Receives the created, updated and deleted trigger events; they are enqueued only after the
    /// job has been written back.
    /// </summary>
    private readonly IEventBusPipe<SpaceTaskTriggersApiController> _eventBusPipe;
    private readonly ISpaceTasksService _spaceTasksService;
    private readonly ITriggerDtoMapper _triggerDtoMapper;
    private readonly TriggerUpdateRequestDtoMapper _updateRequestDtoMapper;
    private readonly TriggerRequestDeserializer _requestDeserializer;
    private readonly TriggerMapperFactory _triggerMapperFactory;
    /// <summary>
    /// Per-space lock; create, patch and delete hold it around the coordinator change, UpdateJob
    /// and the event, while read, reset and retry never take it.
    /// </summary>
    private readonly ITasksLock _tasksLock;

    /// <summary>
    /// Initialize <see cref="SpaceTaskTriggersApiController"/> with predefined data.
    /// </summary>
    /// <param name="currentContext">Provider for user personal information.</param>
    /// <param name="spaceTasksService">Service for accessing Space tasks data.</param>
    /// <param name="triggerDtoMapper">Mapper for working with tasks triggers</param>
    public SpaceTaskTriggersApiController(
      ICurrentContext currentContext,
      IAuthorizationService authorizationService,
      IEventBusPipe<SpaceTaskTriggersApiController> eventBusPipe,
      ISpaceTasksService spaceTasksService,
      ITriggerDtoMapper triggerDtoMapper,
      TriggerUpdateRequestDtoMapper updateRequestDtoMapper,
      TriggerRequestDeserializer requestDeserializer,
      TriggerMapperFactory triggerMapperFactory,
      ITasksLock tasksLock)
    {
      _currentContext = currentContext;
      _authorizationService = authorizationService;
      _eventBusPipe = eventBusPipe;
      _spaceTasksService = spaceTasksService;
      _triggerDtoMapper = triggerDtoMapper;
      _updateRequestDtoMapper = updateRequestDtoMapper;
      _requestDeserializer = requestDeserializer;
      _triggerMapperFactory = triggerMapperFactory;
      _tasksLock = tasksLock;
    }

    /// <summary>
    /// Get trigger information
    /// </summary>
    /// <param name="taskId">Task id</param>
    /// <param name="triggerIdRaw">Trigger Id</param>
    [HttpGet("{trigger-id}")]
    [ResponseCache(Location = ResponseCacheLocation.None, NoStore = true)]
    [AllowNoLicenceAccess]
    public async Task<IActionResult> Get(
      [FromRoute(Name = "taskId")] Guid taskId,
      [FromRoute(Name = "trigger-id")] String triggerIdRaw,
      CancellationToken cancellationToken)
    {
      // The raw route segment alone is never used as a key; job membership and coordinator lookups
      // both use this composed id.
      var triggerId = CompositeTriggerSourceId.Compose(triggerIdRaw, taskId);

      var space = _currentContext.Space;
      var feature = _spaceTasksService.GetComposedServerTaskFeature(space);
      // Match yields the job or throws, so a missing task is reported as not found before
      // authorization runs.
      var job = feature.ServerTasksRepository.SpaceTasks
        .GetJobById(taskId)
        .Match(j => j, () => { throw new ApiNotFoundException($"Task with  id = {taskId} not found"); });

      var authorizationResult = await _authorizationService.AuthorizeAsync(
        _currentContext.InitiatorContext,
        new SpaceTaskResource(space, job),
        SpecificTaskOperations.TaskTriggerManage,
        cancellationToken);

      // A denied user gets the Challenge result instead of an exception, and the trigger existence
      // checks below are never reached.
      if (!authorizationResult.Succeeded) return Challenge(_currentContext, "Retrieving trigger is forbidden.");

      // Membership in the job's own trigger list is checked first, so only ids the route's task
      // lists are passed to the coordinator.
      if (!job.TriggersIds.Contains(triggerId))
        throw new ApiNotFoundException($"Trigger with  id = {triggerId} not found");

      var dataTrigger = await feature.TriggersCoordinator.TryGet(triggerId);
      // An id the job lists but the coordinator cannot supply gets the same not-found answer as an
      // unlisted id.
      if (OptionExt.IsNone(dataTrigger))
        throw new ApiNotFoundException($"Trigger with  id = {triggerId} not found");

      // The stored trigger is mapped with the Filter segment, the same shape that create and patch
      // return.
      var triggerBaseDto = _triggerDtoMapper.ToDto(TriggerSegmentDto.Filter, dataTrigger.Value);

      return Ok(triggerBaseDto);
    }

    /// <summary>
    /// Reset trigger status
    /// </summary>
    /// <param name="taskId">Task id</param>
    /// <param name="triggerIdRaw">Trigger Id</param>
    [HttpPost("{trigger-id}/reset")]
    public async Task<IActionResult> Reset(
      [FromRoute(Name = "taskId")] Guid taskId,
      [FromRoute(Name = "trigger-id")] String triggerIdRaw,
      CancellationToken cancellationToken)
    {
      var space = _currentContext.Space;
      var triggerId = CompositeTriggerSourceId.Compose(triggerIdRaw, taskId);

      var feature = _spaceTasksService.GetComposedServerTaskFeature(space);
      var job = feature.ServerTasksRepository.SpaceTasks
        .GetJobById(taskId)
        .Match(j => j, () => { throw new ApiNotFoundException($"Task with  id = {taskId} not found"); });

      var authorizationResult = await _authorizationService.AuthorizeAsync(
        _currentContext.InitiatorContext,
        new SpaceTaskResource(space, job),
        SpecificTaskOperations.TaskTriggerManage,
        cancellationToken);

      if (!authorizationResult.Succeeded) return Challenge(_currentContext, "Resetting trigger is forbidden.");

      if (!job.TriggersIds.Contains(triggerId))
        throw new ApiNotFoundException($"Trigger with  id = {triggerId} not found");

      // Reset acts only on coordinator state: no lock, no UpdateJob and no event, and the job
      // itself is left unchanged here.
      await feature.TriggersCoordinator.Reset(triggerId);

      return NoContent();
    }

    /// <summary>
    /// Retry trigger
    /// </summary>
    /// <param name="taskId">Task id</param>
    /// <param name="triggerIdRaw">Trigger id</param>
    [HttpPost("{trigger-id}/retry")]
    public async Task<IActionResult> Retry(
      [FromRoute(Name = "taskId")] Guid taskId,
      [FromRoute(Name = "trigger-id")] String triggerIdRaw,
      CancellationToken cancellationToken)
    {
      var space = _currentContext.Space;

      var triggerId = CompositeTriggerSourceId.Compose(triggerIdRaw, taskId);
      var feature = _spaceTasksService.GetComposedServerTaskFeature(space);
      var job = feature.ServerTasksRepository.SpaceTasks
        .GetJobById(taskId)
        .Match(j => j, () => { throw new ApiNotFoundException($"Task with  id = {taskId} not found"); });

      var authorizationResult = await _authorizationService.AuthorizeAsync(
        _currentContext.InitiatorContext,
        new SpaceTaskResource(space, job),
        SpecificTaskOperations.TaskTriggerManage,
        cancellationToken);

      if (!authorizationResult.Succeeded) return Challenge(_currentContext, "Retrying trigger is forbidden.");

      if (!job.TriggersIds.Contains(triggerId))
        throw new ApiNotFoundException($"Trigger with  id = {triggerId} not found");

      // Like Reset, this only asks the coordinator to restart the trigger and returns 204 without
      // persisting the job or raising an event.
      await feature.TriggersCoordinator.Restart(triggerId);
      return NoContent();
    }

    /// <summary>
    /// Create trigger for Task
    /// </summary>
    /// <param name="taskId">Task id</param>
    /// <param name="triggerType">Type of trigger. Trigger types continuous and periodic are available to new trigger configuration.</param>
    [HttpPost]
    public async Task<IActionResult> CreateTaskTrigger(
      [FromRoute(Name = "taskId")] Guid taskId,
      [FromQuery] TriggerTypeDto triggerType,
      CancellationToken cancellationToken)
    {
      var space = _currentContext.Space;
      var feature = _spaceTasksService.GetComposedServerTaskFeature(space);
      var tasks = feature.ServerTasksRepository.SpaceTasks;
      var job = tasks.GetJobById(taskId)
        .ValueOrRaiseExceptionAction(() => { throw new ApiNotFoundException($"Task with  id = {taskId} not found"); });

      var authorizationResult = await _authorizationService.AuthorizeAsync(
        _currentContext.InitiatorContext,
        new SpaceTaskResource(space, job),
        SpecificTaskOperations.TaskTriggerManage,
        cancellationToken);

      if (!authorizationResult.Succeeded) return Challenge(_currentContext, "Creating trigger is forbidden.");

      // The body is read according to the triggerType query value, and TryValidateModel records
      // attribute errors in ModelState without stopping.
      var dto = await _requestDeserializer.GetDtoAsync(triggerType, HttpContext.Request.Body);
      TryValidateModel(dto);

      var mapper = _triggerMapperFactory.GetMapperForTriggerType(triggerType);
      // The type-specific mapper adds its own errors to the same ModelState, so the check below
      // reports attribute and mapper errors together.
      await mapper.ValidateCreateAsync(dto, ModelState, space, cancellationToken);

      if (!ModelState.IsValid) return ErrorResponseBuilder.BadArguments(ModelState);

      // The configuration is built from the DTO before the lock is taken, keeping the locked
      // section short.
      var trigger = await _triggerDtoMapper.CreateTriggerConfiguration(taskId, dto, space);

      // Waiting for the lock honours the request token, but the coordinator call inside gets
      // CancellationToken.None. Once the lock is held, an aborted request therefore does not
      // cancel the coordinator change between it and UpdateJob.
      using (await _tasksLock.LockAsync(space, cancellationToken))
      {
        var triggerWithStatus =
          await feature.TriggersCoordinator.CreateTrigger(job, trigger, CancellationToken.None);
        // The same job instance given to CreateTrigger is written back to the repository while the
        // lock is still held.
        tasks.UpdateJob(job);
        // The event carries the configuration as returned by the coordinator, not the one built
        // from the request.
        _eventBusPipe.EnqueueEvent(new TaskTriggerCreatedEvent(_currentContext.InitiatorContext, space, job.ID, job,
          triggerWithStatus.Configuration));

        var triggerBaseDto = _triggerDtoMapper.ToDto(TriggerSegmentDto.Filter, triggerWithStatus);

        return Ok(triggerBaseDto);
      }
    }

    /// <summary>
    /// Update trigger for Task
    /// </summary>
    /// <param name="taskId">Task id</param>
    /// <param name="triggerIdRaw">Trigger id</param>
    [HttpPatch("{trigger-id}")]
    public async Task<IActionResult> PatchTaskTrigger(
      [FromRoute(Name = "taskId")] Guid taskId,
      [FromRoute(Name = "trigger-id")] String triggerIdRaw,
      CancellationToken cancellationToken)
    {
      var space = _currentContext.Space;
      var feature = _spaceTasksService.GetComposedServerTaskFeature(space);
      var tasks = feature.ServerTasksRepository.SpaceTasks;
      // This first load serves only the authorization check; the job is loaded again once the lock
      // is held.
      var job = tasks.GetJobById(taskId)
        .ValueOrRaiseExceptionAction(() => { throw new ApiNotFoundException($"Task with  id = {taskId} not found"); });

      var authorizationResult = await _authorizationService.AuthorizeAsync(
        _currentContext.InitiatorContext,
        new SpaceTaskResource(space, job),
        SpecificTaskOperations.TaskTriggerManage,
        cancellationToken);

      if (!authorizationResult.Succeeded) return Challenge(_currentContext, "Updating trigger is forbidden.");

      var triggerHookId = CompositeTriggerSourceId.Compose(triggerIdRaw, taskId);

      using (await _tasksLock.LockAsync(space, cancellationToken))
      {
        // The job is read again under the lock, so the patch applies to the stored state rather
        // than to a copy another request may have changed since the first load.
        job = tasks.GetJobById(taskId)
          .ValueOrRaiseExceptionAction(() => { throw new ApiNotFoundException($"Task with  id = {taskId} not found"); });
        // A trigger id that the task does not contain gives not found, and the message includes
        // both the trigger id and the task id.
        var triggerConfiguration = job.TryGetTrigger(triggerHookId)
          .ValueOrRaiseExceptionAction(() => { throw new ApiNotFoundException($"Trigger with  id = {triggerHookId} not found for task with id = {taskId}"); });

        // The patch body is applied to the current configuration, giving the updated configuration
        // plus a request DTO used only for validation; errors found while patching go into
        // ModelState.
        var (updatedConfiguration, cretreRequestTriggerDto) = await _updateRequestDtoMapper.ApplyPatchTo(
          triggerConfiguration, HttpContext.Request.Body, ModelState, space);

        TryValidateModel(cretreRequestTriggerDto);

        // The mapper is picked from the runtime type of the stored configuration, not from any
        // request value.
        var mapper = _triggerMapperFactory.GetMapperForConfigurationType(triggerConfiguration.GetType());
        await mapper.ValidateUpdateAsync(cretreRequestTriggerDto, triggerConfiguration, ModelState, space, cancellationToken);

        // Returning here leaves the using block, which releases the lock with nothing changed in
        // the coordinator or the repository.
        if (!ModelState.IsValid) return ErrorResponseBuilder.BadArguments(ModelState);

        // The token is CancellationToken.None for the same reason as in create, so the update and
        // UpdateJob complete together once started.
        var updatedTrigger =
          await feature.TriggersCoordinator.UpdateTrigger(job, updatedConfiguration, CancellationToken.None);
        tasks.UpdateJob(job);
        _eventBusPipe.EnqueueEvent(new TaskTriggerUpdatedEvent(_currentContext.InitiatorContext, space, job.ID, job,
          updatedTrigger.Configuration));

        var triggerBaseDto = _triggerDtoMapper.ToDto(TriggerSegmentDto.Filter, updatedTrigger);

        return Ok(triggerBaseDto);
      }
    }

    /// <summary>
    /// Delete trigger for Task
    /// </summary>
    /// <param name="taskId">Task id</param>
    /// <param name="triggerIdRaw">Trigger id</param>
    [HttpDelete("{trigger-id}")]
    public async Task<IActionResult> DeleteTaskTrigger(
      [FromRoute(Name = "taskId")] Guid taskId,
      [FromRoute(Name = "trigger-id")] String triggerIdRaw,
      CancellationToken cancellationToken)
    {
      var space = _currentContext.Space;
      var feature = _spaceTasksService.GetComposedServerTaskFeature(space);
      var tasks = feature.ServerTasksRepository.SpaceTasks;
      var job = tasks.GetJobById(taskId)
        .ValueOrRaiseExceptionAction(() => { throw new ApiNotFoundException($"Task with  id = {taskId} not found"); });

      var authorizationResult = await _authorizationService.AuthorizeAsync(
        _currentContext.InitiatorContext,
        new SpaceTaskResource(space, job),
        SpecificTaskOperations.TaskTriggerManage,
        cancellationToken);

      if (!authorizationResult.Succeeded) return Challenge(_currentContext, "Deleting trigger is forbidden.");

      using (await _tasksLock.LockAsync(space, cancellationToken))
      {
        // The job is reloaded under the lock for the same reason as in patch, so the removal works
        // on the stored job.
        job = tasks.GetJobById(taskId)
          .ValueOrRaiseExceptionAction(() => { throw new ApiNotFoundException($"Task with  id = {taskId} not found"); });
        var triggerId = CompositeTriggerSourceId.Compose(triggerIdRaw, taskId);

        // The trigger is removed from the job first; the option holds the removed configuration,
        // or none if the job had no such trigger.
        FSharpOption<TriggerSourceConfiguration> removedTriggerOption = job.RemoveTrigger(triggerId);
        if (OptionExt.IsSome(removedTriggerOption))
        {
          // The coordinator removal, the job write-back and the event happen only when the job
          // really held the trigger.
          await feature.TriggersCoordinator.Remove(job, triggerId);
          tasks.UpdateJob(job);
          _eventBusPipe.EnqueueEvent(new TaskTriggerDeletedEvent(_currentContext.InitiatorContext, space, job.ID, job,
            removedTriggerOption.Value));
        }

        // A 204 is returned whether or not a trigger was removed, so deleting an id that is
        // already gone still succeeds.
        return NoContent();
      }
    }
  }
}
