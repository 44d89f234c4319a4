/*
 * Runs a bound task when its trigger fires. Requests go in through EnqueueMessageAsync to the
 * mailbox, which the constructor gives this instance as its consumer. HandleAsync looks up the
 * space and the task, then starts the computation with an empty parameter list under a system
 * initiator tied to the trigger, and waits for the run to finish. Destroy sets the finalizing flag
 * before completing the mailbox, so any message delivered afterwards is dropped.
 */
namespace Morph.Server.BusinessLogic.Services.Triggers;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Services.ComputationServices.ResultValidators;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

public class TaskTriggeringHandler : ICanConsumeAsync<TaskTriggerHandlerMessage>, IConsumer, ITaskTriggeringHandler
{
	private readonly IEventBusPipe<TaskTriggeringHandler> _eventBusPipe;

	private readonly ITaskTriggerMailbox _mailbox;

	private readonly IComputationsManagementService _computationsManagementService;

	private readonly ISpacesService _spacesService;

	private readonly ISpaceTasksService _spaceTasksService;

	private readonly IInitiatorContextFactory _initiatorContextFactory;

	/// <summary>
	/// Set only by Destroy. Once it is true, HandleAsync returns at once for every message.
	/// </summary>
	private bool _isFinalizing;

	public TaskTriggeringHandler(IEventBusPipe<TaskTriggeringHandler> eventBusPipe, ITaskTriggerMailbox mailbox, IComputationsManagementService computationsManagementService, ISpacesService spacesService, ISpaceTasksService spaceTasksService, IInitiatorContextFactory initiatorContextFactory)
	{
		_mailbox = mailbox;
		_eventBusPipe = eventBusPipe;
		_computationsManagementService = computationsManagementService;
		_spacesService = spacesService;
		_spaceTasksService = spaceTasksService;
		_initiatorContextFactory = initiatorContextFactory;
		_mailbox.SetConsumer(this);
	}

	private void SpaceNotFound(string spaceName, Guid taskId)
	{
		_eventBusPipe.LogError($"Failed to trigger task {taskId}: Space '{spaceName}' not found");
	}

	private void TaskNotFound(string spaceName, Guid taskId)
	{
		_eventBusPipe.LogWarn($"Failed to trigger task {taskId} bound task :Task not found in space '{spaceName}'");
	}

	public async Task HandleAsync(TaskTriggerHandlerMessage message)
	{
		if (_isFinalizing)
		{
			return;
		}
		if (message is TaskTriggerHandlerMessage.StartTask startTask)
		{
			await InternalHandleAsync(startTask).ConfigureAwait(continueOnCapturedContext: false);
			return;
		}
		// Only StartTask messages are handled; any other subtype raises
		// ArgumentOutOfRangeException.
		throw new ArgumentOutOfRangeException("message");
	}

	private async Task InternalHandleAsync(TaskTriggerHandlerMessage.StartTask request)
	{
		if (request == null)
		{
			throw new ArgumentNullException("request");
		}
		FSharpOption<IServerSpace> fSharpOption = _spacesService.TryGetSpace(request.SpaceName);
		// A missing space is logged as an error and a missing task as a warning. Neither case
		// throws, so the message is simply consumed.
		if (OptionExt.IsNone(fSharpOption))
		{
			SpaceNotFound(request.SpaceName, request.TaskId);
			return;
		}
		FSharpOption<ServerJob> fSharpOption2 = _spaceTasksService.GetSpaceTaskOption(fSharpOption.Value, request.TaskId);
		if (OptionExt.IsNone(fSharpOption2))
		{
			TaskNotFound(request.SpaceName, request.TaskId);
			return;
		}
		string triggerIdStr = request.TriggerSourceConfiguration.Id.AsString();
		// The initiator is the system with the task-trigger subtype, and it carries the space name
		// and the trigger id.
		InitiatorContext context = _initiatorContextFactory.ForSystem(InitiatorSystemSubtype.NewTaskTrigger(request.SpaceName, request.TriggerSourceConfiguration.Id));
		try
		{
			_eventBusPipe.LogDebug($"Starting task '{request.TaskId}' in space '{request.SpaceName}' from trigger {triggerIdStr} ({request.TriggerSourceConfiguration.TriggerType})");
			// There are two awaits. The inner one waits for StartTaskAsync to start the
			// computation, and the outer one waits on the returned run through AsAwaitable. So
			// this method does not return until the task run has completed.
			await (await _computationsManagementService.StartTaskAsync(context, fSharpOption.Value, fSharpOption2.Value, new List<JobParameter>(), NoResultValidator.Instance, UploadContextId.NotSet, CausalityId.None).ConfigureAwait(continueOnCapturedContext: false)).AsAwaitable().ConfigureAwait(continueOnCapturedContext: false);
			_eventBusPipe.LogDebug($"Task '{request.TaskId}' completed from trigger {triggerIdStr}");
		}
		catch (ComputationStartForbiddenException)
		{
			// A forbidden start is logged at debug level and goes no further. Any other exception
			// leaves this method.
			_eventBusPipe.LogDebug($"Task '{request.TaskId}' initiation forbidden in space '{request.SpaceName}' from trigger {triggerIdStr}");
		}
	}

	public Task HandleException(TaskTriggerHandlerMessage value, Exception ex)
	{
		// value may be null or a subtype other than StartTask. The else branch logs its type name,
		// which is empty when value is null.
		TaskTriggerHandlerMessage.StartTask startTask = value as TaskTriggerHandlerMessage.StartTask;
		if (startTask != null)
		{
			_eventBusPipe.LogException(ex, $"Failed to trigger task '{startTask.TaskId}' in space '{startTask.SpaceName}' .");
		}
		else
		{
			_eventBusPipe.LogException(ex, "Failed to process TaskTriggerHandlerMessage of type '" + value?.GetType().Name + "'.");
		}
		return Task.CompletedTask;
	}

	public async ValueTask EnqueueMessageAsync(TaskTriggerHandlerMessage request)
	{
		await _mailbox.EnqueueAsync(request).ConfigureAwait(continueOnCapturedContext: false);
	}

	public void Destroy()
	{
		_isFinalizing = true;
		_mailbox.Complete();
	}
}
