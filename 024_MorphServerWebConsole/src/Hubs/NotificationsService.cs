/*
 * Turns server-side events into SignalR notifications and queues them for delivery instead of
 * sending them straight to clients. The events cover tasks, issues, computations, custom API
 * endpoints, web automation executions, admin dashboards, RAM usage and user sessions. Each public
 * method first maps the domain object to a DTO and works out the target group names, using
 * NotificationHubGroups or one of the group resolvers. It then wraps the payload in a notification
 * type and enqueues a SignalRNotification that carries the targets, the payload and a delegate
 * from the nested Notifications class that calls the matching client method. Delivery is left to
 * the consumer that the constructor registers on the shared mailbox queue, so queuing calls return
 * without waiting on any client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Morph.Server.BusinessLogic.Boards.Issues;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Model.Dashboards.Spaces;
using Morph.Server.BusinessLogic.Model.Dashboards.Workers;
using Morph.Server.BusinessLogic.Services.AdminDashboard;
using Morph.Server.BusinessLogic.Services.Boards;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.Dto;
using Morph.Server.Dto.Boards;
using Morph.Server.Dto.SignalR.Notifications;
using Morph.Server.Dto.V1.Admin.AdminDashboard;
using Morph.Server.Dto.V1.Admin.DynamicLicenses;
using Morph.Server.Dto.V1.Admin.RunAsAccounts;
using Morph.Server.Dto.V1.Admin.Spaces;
using Morph.Server.Dto.V1.Computations;
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.Dto.V1.Server;
using Morph.Server.Dto.V1.Tasks;
using Morph.Server.Dto.V1.WebAutomation.WebTaskExecutions;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.DynamicLicensing;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;
using Morph.Server.WebConsole.DtoBuilders.V1.SpaceFeatures;
using Morph.Server.WebConsole.DtoBuilders.V1.Triggers;
using Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;



namespace Morph.Server.WebConsole.Hubs
{
	/// <summary>
	/// Implements both notification interfaces with the same set of methods; every public method
	/// here ends by enqueuing exactly one notification, except FailedComputationsDisappeared, which
	/// enqueues one per input item.
	/// </summary>
	public class NotificationsService : INotificationsService, ISignalNotifications
	{
		/// <summary>
		/// Injected builder used only by the custom API endpoint create and update methods; most
		/// other DTOs come from static builders.
		/// </summary>
		private readonly ICustomApiEndpointDtoBuilder _customApiEndpointDtoBuilder;
		/// <summary>
		/// Passed into TaskShortDtoBuilder so the trigger data of a task can be mapped into its
		/// short DTO.
		/// </summary>
		private readonly ITriggerDtoMapper _triggerDtoMapper;
		/// <summary>
		/// Typed hub context whose client proxies expose the methods of IClientMethodsContract;
		/// only the HubGroup, HubGroups and HubClient helpers read it.
		/// </summary>
		private readonly IHubContext<NotificationsHub, IClientMethodsContract> _coreHubContext;
		/// <summary>
		/// Every public method routes its notification through this queue; the consumer attached in
		/// the constructor decides when and how items reach SignalR.
		/// </summary>
		private readonly IMailboxQueue<SignalRNotification> _notificationQueue;
		/// <summary>
		/// Group resolvers are created per service instance rather than injected; the computation
		/// resolver is called twice per computation event, once with each flag value.
		/// </summary>
		private readonly ComputationNotificationsGroupsResolver _computationNotificationsGroupsResolver = new ComputationNotificationsGroupsResolver();
		private readonly CustomApiServerNotificationsGroupResolver _customApiServerNotificationsGroupResolver = new();
		private readonly WebAutomationNotificationsGroupResolver _webAutomationNotificationsGroupResolver = new();

		/// <summary>
		/// Receives the consumer only to attach it to the queue, so the queue already has its
		/// consumer by the time any public method enqueues work.
		/// </summary>
		public NotificationsService(
			ICustomApiEndpointDtoBuilder customApiEndpointDtoBuilder,
			ITriggerDtoMapper triggerDtoMapper,
			IHubContext<NotificationsHub, IClientMethodsContract> coreHubContext,
			IMailboxQueue<SignalRNotification> notificationQueue,
			SignalRNotificationConsumer consumer
		)
		{
			_customApiEndpointDtoBuilder = customApiEndpointDtoBuilder;
			_triggerDtoMapper = triggerDtoMapper;
			_coreHubContext = coreHubContext;
			_notificationQueue = notificationQueue;
			_notificationQueue.SetConsumer(consumer);
		}

		/// <summary>
		/// One static delegate per client method, so each notification carries a fixed, typed
		/// pairing of payload and client call; the delegate runs later, when the consumer invokes
		/// it against a resolved client proxy. Some field names drop or keep the wa prefix
		/// differently from the client method they call, for example WebExecutionAppeared calls
		/// waWebExecutionAppeared.
		/// </summary>
		private static class Notifications
		{
			public static readonly Func<IClientMethodsContract, TaskAddedNotification, Task> TaskAdded = (hub, n) => hub.taskAdded(n);
			public static readonly Func<IClientMethodsContract, TaskUpdatedNotification, Task> TaskUpdated = (hub, n) => hub.taskUpdated(n);
			public static readonly Func<IClientMethodsContract, TaskDeletedNotification, Task> TaskDeleted = (hub, n) => hub.taskDeleted(n);
			public static readonly Func<IClientMethodsContract, TaskGroupsChangedNotification, Task> TaskGroupsChanged = (hub, n) => hub.taskGroupsChanged(n);
			public static readonly Func<IClientMethodsContract, TasksCollectionChangedNotification, Task> TasksCollectionChanged = (hub, n) => hub.tasksCollectionChanged(n);
			public static readonly Func<IClientMethodsContract, IssueCreatedNotification, Task> IssueCreated = (hub, n) => hub.issueCreated(n);
			public static readonly Func<IClientMethodsContract, IssueUpdatedNotification, Task> IssueUpdated = (hub, n) => hub.issueUpdated(n);
			public static readonly Func<IClientMethodsContract, IssueDeletedNotification, Task> IssueDeleted = (hub, n) => hub.issueDeleted(n);
			public static readonly Func<IClientMethodsContract, FailedComputationAppearedNotification, Task> FailedComputationAppeared = (hub, n) => hub.failedComputationAppeared(n);
			public static readonly Func<IClientMethodsContract, FailedComputationsDisappearedNotification, Task> FailedComputationsDisappeared = (hub, n) => hub.failedComputationsDisappeared(n);
			public static readonly Func<IClientMethodsContract, ComputationAppearedNotification, Task> ComputationAppeared = (hub, n) => hub.computationAppeared(n);
			public static readonly Func<IClientMethodsContract, ComputationStateChangedNotification, Task> ComputationStateChanged = (hub, n) => hub.computationStateChanged(n);
			public static readonly Func<IClientMethodsContract, ComputationStatusTextChangedNotification, Task> ComputationStatusTextChanged = (hub, n) => hub.computationStatusTextChanged(n);
			public static readonly Func<IClientMethodsContract, ComputationDisappearedNotification, Task> ComputationDisappeared = (hub, n) => hub.computationDisappeared(n);
			public static readonly Func<IClientMethodsContract, ServerLogChangedNotification, Task> ServerLogChanged = (hub, n) => hub.serverLogChanged(n);
			public static readonly Func<IClientMethodsContract, RunAsAccountsDashboardChangedNotification, Task> RunAsAccountsDashboardChanged = (hub, n) => hub.runAsAccountsDashboardChanged(n);
			public static readonly Func<IClientMethodsContract, ComputingAgentChangedNotification, Task> ComputingAgentChanged = (hub, n) => hub.computingAgentChanged(n);
			public static readonly Func<IClientMethodsContract, DynamicLicensesDashboardChangedNotification, Task> DynamicLicensesDashboardChanged = (hub, n) => hub.dynamicLicensesDashboardChanged(n);
			public static readonly Func<IClientMethodsContract, SpacesDashboardChangedNotification, Task> SpacesDashboardChanged = (hub, n) => hub.spacesDashboardChanged(n);
			public static readonly Func<IClientMethodsContract, SpaceStateChangedNotification, Task> SpaceStateChanged = (hub, n) => hub.spaceStateChanged(n);
			public static readonly Func<IClientMethodsContract, ComputerRamUsageUpdatedNotification, Task> ComputerRamUsageUpdated = (hub, n) => hub.computerRamUsageUpdated(n);
			public static readonly Func<IClientMethodsContract, SpaceRamUsageUpdatedNotification, Task> SpaceRamUsageUpdated = (hub, n) => hub.spaceRamUsageUpdated(n);
			public static readonly Func<IClientMethodsContract, UserSessionsListChangedNotification, Task> UserSessionsListChanged = (hub, n) => hub.userSessionsListChanged(n);
			public static readonly Func<IClientMethodsContract, ApiServerEndpointAddedNotification, Task> ApiServerEndpointAdded = (hub, n) => hub.apiServerEndpointAdded(n);
			public static readonly Func<IClientMethodsContract, ApiServerEndpointUpdatedNotification, Task> ApiServerEndpointUpdated = (hub, n) => hub.apiServerEndpointUpdated(n);
			public static readonly Func<IClientMethodsContract, ApiServerEndpointsMassPatchedNotification, Task> ApiServerEndpointsMassPatched = (hub, n) => hub.apiServerEndpointsMassPatched(n);
			public static readonly Func<IClientMethodsContract, ApiServerEndpointDeletedNotification, Task> ApiServerEndpointDeleted = (hub, n) => hub.apiServerEndpointDeleted(n);
			public static readonly Func<IClientMethodsContract, ApiServerEnvironmentChangedNotification, Task> ApiServerEnvironmentChanged = (hub, n) => hub.apiServerEnvironmentChanged(n);
			/// <summary>
			/// The field name carries a Wa prefix and the client method name does as well; keep
			/// them paired when adding new web automation notifications.
			/// </summary>
			public static readonly Func<IClientMethodsContract, WebTasksCollectionChangedNotification, Task> WaWebTasksCollectionChanged = (hub, n) => hub.waWebTasksCollectionChanged(n);
			public static readonly Func<IClientMethodsContract, WebAutomationEnvironmentChangedNotification, Task> WaEnvironmentChanged = (hub, n) => hub.waEnvironmentChanged(n);
			/// <summary>
			/// The field names for web execution events have no Wa prefix, but each one invokes a
			/// client method whose name starts with waWebExecution.
			/// </summary>
			public static readonly Func<IClientMethodsContract, WebExecutionAppearedNotification, Task> WebExecutionAppeared = (hub, n) => hub.waWebExecutionAppeared(n);
			public static readonly Func<IClientMethodsContract, WebExecutionStateChangedNotification, Task> WebExecutionStateChanged = (hub, n) => hub.waWebExecutionStateChanged(n);
			public static readonly Func<IClientMethodsContract, WebExecutionStatusTextChangedNotification, Task> WebExecutionStatusTextChanged = (hub, n) => hub.waWebExecutionStatusTextChanged(n);
			public static readonly Func<IClientMethodsContract, WebExecutionDisappearedNotification, Task> WebExecutionDisappeared = (hub, n) => hub.waWebExecutionDisappeared(n);
			public static readonly Func<IClientMethodsContract, BoardEventNotification, Task> BoardEvent = (hub, n) => hub.boardEvent(n);
			public static readonly Func<IClientMethodsContract, AdminDashboardChangedNotification, Task> AdminDashboardChanged = (hub, n) => hub.adminDashboardChanged(n);
			public static readonly Func<IClientMethodsContract, ServerForceLogoutNotification, Task> ServerForceLogout = (hub, n) => hub.serverForceLogout(n);
			public static readonly Func<IClientMethodsContract, UserProfileChangedNotification, Task> UserProfileChanged = (hub, n) => hub.userProfileChanged(n);
		}

		/// <summary>
		/// These return typed client proxies from the hub context for one group, a set of groups or
		/// one connection. Calls made on a proxy go straight to SignalR and bypass the queue.
		/// </summary>
		private IClientMethodsContract HubGroup(string group) => _coreHubContext.Clients.Group(group);
		/// <summary>
		/// The group sequence is materialised to a list because Clients.Groups takes a read-only
		/// list.
		/// </summary>
		private IClientMethodsContract HubGroups(IEnumerable<string> groups) => _coreHubContext.Clients.Groups(groups.ToList());
		private IClientMethodsContract HubClient(string connectionId) => _coreHubContext.Clients.Client(connectionId);

		/// <summary>
		/// Wraps a single group name, the client delegate and the payload into a typed notification
		/// and hands it to the queue.
		/// </summary>
		private void QueueNotificationGroup<T>(string group, Func<IClientMethodsContract, T, Task> invoker, T data)
		{
			_notificationQueue.Enqueue(new SignalRNotification<T>(group, invoker, data));
		}
		/// <summary>
		/// Chosen by overload resolution whenever the argument is already a List&lt;string&gt;, as
		/// it is for the task, failed computation and computation methods. The caller's list
		/// instance is handed on as is, which is why each caller builds a new list per call.
		/// </summary>
		private void QueueNotificationGroups<T>(List<string> groups, Func<IClientMethodsContract, T, Task> invoker, T data)
		{
			_notificationQueue.Enqueue(new SignalRNotification<T>(groups, invoker, data));
		}

		/// <summary>
		/// Fallback for other sequences; ToList materialises the groups at enqueue time, so a
		/// lazily evaluated resolver result is enumerated once here and not later by the consumer.
		/// </summary>
		private void QueueNotificationGroups<T>(IEnumerable<string> groups, Func<IClientMethodsContract, T, Task> invoker, T data)
		{
			_notificationQueue.Enqueue(new SignalRNotification<T>(groups.ToList(), invoker, data));
		}

		/// <summary>
		/// Targets a single connection id rather than a group, using the explicit
		/// NotificationTargetType.Connection constructor of SignalRNotification.
		/// </summary>
		private void QueueConnectionNotification<T>(string connectionId, Func<IClientMethodsContract, T, Task> invoker, T data)
		{
			_notificationQueue.Enqueue(new SignalRNotification<T>(NotificationTargetType.Connection, connectionId, invoker, data));
		}

		/// <summary>
		/// The array of new log records goes into the payload unchanged and is sent to the one
		/// server log group.
		/// </summary>
		public void ServerLogChanged(string[] newRecords)
		{
			var notification = new ServerLogChangedNotification
			{
				NewRecords = newRecords
			};

			var group = NotificationHubGroups.ServerLogGroup();
			QueueNotificationGroup(group, Notifications.ServerLogChanged, notification);
		}

		/// <summary>
		/// Computer-wide RAM usage goes to the single group returned by
		/// EveryoneComputerRamUsageEvents; the space variant below uses a per-space group instead.
		/// </summary>
		public void ComputerRAMUsageUpdated(ComputerRAMUsage computerRAMUsage)
		{
			var dto = ComputerRamUsageDtoBuilder.ToDto(computerRAMUsage);
			var notification = new ComputerRamUsageUpdatedNotification()
			{
				RamUsage = dto
			};

			var group = NotificationHubGroups.EveryoneComputerRamUsageEvents();
			QueueNotificationGroup(group, Notifications.ComputerRamUsageUpdated, notification);
		}

		/// <summary>
		/// The group name is derived from spaceName, so only subscribers of that space receive the
		/// update, and the space name is repeated in the payload.
		/// </summary>
		public void SpaceRAMUsageUpdated(string spaceName, ComputerRAMUsage ramUsage)
		{
			var dto = ComputerRamUsageDtoBuilder.ToDto(ramUsage);
			var group = NotificationHubGroups.SpaceRamUsageEvents(spaceName);
			var notification = new SpaceRamUsageUpdatedNotification()
			{
				SpaceName = spaceName,
				RamUsage = dto
			};
			QueueNotificationGroup(group, Notifications.SpaceRamUsageUpdated, notification);
		}

		/// <summary>
		/// The payload carries only the space name and no task data, and it goes to the space's
		/// all-tasks group.
		/// </summary>
		public void TasksCollectionChanged(string spaceName)
		{
			var inGroup = NotificationHubGroups.SingleSpaceAllTasksEventsGroup(spaceName);
			var notification = new TasksCollectionChangedNotification() { SpaceName = spaceName };
			QueueNotificationGroup(inGroup, Notifications.TasksCollectionChanged, notification);
		}

		/// <summary>
		/// The whole task group set is converted to DTOs and sent to the same per-space all-tasks
		/// group that TasksCollectionChanged uses.
		/// </summary>
		public void TasksGroupsChanged(string spaceName, SpaceTaskGroups spaceTaskGroups)
		{
			var taskGroupDtos = TaskGroupsDtoBuilder.ToDto(spaceTaskGroups);
			var inGroup = NotificationHubGroups.SingleSpaceAllTasksEventsGroup(spaceName);
			var notification = new TaskGroupsChangedNotification() { SpaceName = spaceName, TaskGroups = taskGroupDtos };
			QueueNotificationGroup(inGroup, Notifications.TaskGroupsChanged, notification);
		}



		/// <summary>
		/// The group is keyed by both the normalized space name and the listener id, so a board
		/// event reaches only the subscribers of that one listener in that space.
		/// </summary>
		public void NotifyBoardSubscription(IServerSpace serverSpace, BoardListenerId listenerId, BoardEvent boardEvent)
		{
			var eventDto = BoardEventDtoBuilder.ToDto(boardEvent);
			var notification = new BoardEventNotification
			{
				SpaceName = serverSpace.NameNormalized,
				BoardEvent = eventDto
			};

			var inGroup = NotificationHubGroups.SpaceBoardEvents(serverSpace.NameNormalized, listenerId);
			QueueNotificationGroup(inGroup, Notifications.BoardEvent, notification);
		}

		/// <summary>
		/// The task DTO is built with the current computation count and trigger models. It is then
		/// sent to three groups: all tasks of the space, this single task, and all tasks across all
		/// spaces. The per-task group name is built from serverSpace.Name, while the space-wide
		/// group and the payload use NameNormalized.
		/// </summary>
		public void TasksCreated(IServerSpace serverSpace, ServerJob task, int currentComputationsCount, TriggerDataModel[] triggerDataModels)
		{
			var taskShortDto = TaskShortDtoBuilder.ToDto(_triggerDtoMapper, task, currentComputationsCount, triggerDataModels);
			var inGroups = new List<string>()
			{
				NotificationHubGroups.SingleSpaceAllTasksEventsGroup(serverSpace.NameNormalized),
				NotificationHubGroups.SingleSpaceSingleTaskEventsGroup(serverSpace.Name, task.ID),
				NotificationHubGroups.AllSpacesAllTasksEventsGroup()
			};
			var notification = new TaskAddedNotification
			{
				SpaceName = serverSpace.NameNormalized,
				Task = taskShortDto
			};

			QueueNotificationGroups(inGroups, Notifications.TaskAdded, notification);
		}

		/// <summary>
		/// Targets the same three groups as TasksCreated, built in the same way, so any client that
		/// saw a task added also receives its updates.
		/// </summary>
		public void TasksUpdated(IServerSpace serverSpace, ServerJob task, int currentComputationsCount, TriggerDataModel[] triggers)
		{
			var taskShortDto = TaskShortDtoBuilder.ToDto(_triggerDtoMapper, task, currentComputationsCount, triggers);
			var inGroups = new List<string>()
			{
				NotificationHubGroups.SingleSpaceAllTasksEventsGroup(serverSpace.NameNormalized),
				NotificationHubGroups.SingleSpaceSingleTaskEventsGroup(serverSpace.Name, task.ID),
				NotificationHubGroups.AllSpacesAllTasksEventsGroup()
			};

			var notification = new TaskUpdatedNotification
			{
				SpaceName = serverSpace.NameNormalized,
				Task = taskShortDto
			};

			QueueNotificationGroups(inGroups, Notifications.TaskUpdated, notification);
		}
		/// <summary>
		/// Uses the same three groups again; the Guid id is sent as its string form because the
		/// payload field is a string.
		/// </summary>
		public void TasksDeleted(IServerSpace serverSpace, Guid taskId)
		{
			var inGroups = new List<string>()
			{
				NotificationHubGroups.SingleSpaceAllTasksEventsGroup(serverSpace.NameNormalized),
				NotificationHubGroups.SingleSpaceSingleTaskEventsGroup(serverSpace.Name, taskId),
				NotificationHubGroups.AllSpacesAllTasksEventsGroup()
			};

			var notification = new TaskDeletedNotification
			{
				SpaceName = serverSpace.NameNormalized,
				TaskId = taskId.ToString()
			};

			QueueNotificationGroups(inGroups, Notifications.TaskDeleted, notification);
		}

		/// <summary>
		/// The null checks run before any group name or DTO is built, so a null argument throws and
		/// nothing is queued.
		/// </summary>
		public void IssueCreated(string spaceName, IssueEntity issueEntity)
		{
			if (spaceName is null) throw new ArgumentNullException(nameof(spaceName));
			if (issueEntity is null) throw new ArgumentNullException(nameof(issueEntity));

			var inGroup = NotificationHubGroups.SpaceIssuesEvents(spaceName);
			var issueDto = IssuesDtoBuilder.ToDto(issueEntity);
			var notification = new IssueCreatedNotification
			{
				SpaceName = spaceName,
				Issue = issueDto
			};

			QueueNotificationGroup(inGroup, Notifications.IssueCreated, notification);
		}

		/// <summary>
		/// Mirrors IssueCreated, using the same per-space issues group and the same DTO builder,
		/// and differs only in the client method called.
		/// </summary>
		public void IssueUpdated(string spaceName, IssueEntity issueEntity)
		{
			if (spaceName is null) throw new ArgumentNullException(nameof(spaceName));
			if (issueEntity is null) throw new ArgumentNullException(nameof(issueEntity));

			var inGroup = NotificationHubGroups.SpaceIssuesEvents(spaceName);
			var issueDto = IssuesDtoBuilder.ToDto(issueEntity);
			var notification = new IssueUpdatedNotification
			{
				SpaceName = spaceName,
				Issue = issueDto
			};

			QueueNotificationGroup(inGroup, Notifications.IssueUpdated, notification);
		}

		/// <summary>
		/// Only the space name is null-checked, since issueId is a Guid value type; the id travels
		/// to the client as a string.
		/// </summary>
		public void IssueDeleted(string spaceName, Guid issueId)
		{
			if (spaceName is null) throw new ArgumentNullException(nameof(spaceName));

			var inGroup = NotificationHubGroups.SpaceIssuesEvents(spaceName);

			var notification = new IssueDeletedNotification
			{
				SpaceName = spaceName,
				IssueId = issueId.ToString()
			};

			QueueNotificationGroup(inGroup, Notifications.IssueDeleted, notification);
		}

		/// <summary>
		/// Always targets the space's computation group with the flag false and with the flag true.
		/// When the initiator is a RealUserIdentity, it also targets the two per-user groups for
		/// that user id. For example, a failure started by a real user yields four group names, and
		/// any other initiator yields two.
		/// </summary>
		public void FailedComputationAppeared(FailedComputation failedComputation)
		{
			if (failedComputation is null) throw new ArgumentNullException(nameof(failedComputation));

			var dto = FailedComputationDtoBuilder.ToDto(failedComputation);
			var inGroups = new List<string>()
			{
				NotificationHubGroups.SingleSpaceAllTasksComputationsEventsGroup(failedComputation.SpaceName, false),
				NotificationHubGroups.SingleSpaceAllTasksComputationsEventsGroup(failedComputation.SpaceName, true)
			};
			// The pattern match filters out initiator identities of any other type, so only a
			// RealUserIdentity adds user-scoped groups.
			if (failedComputation.InitiatorContext.UserIdentity is RealUserIdentity ri)
			{
				inGroups.Add(NotificationHubGroups.SingleSpaceAllTasksComputationsByADUserEventsGroup(failedComputation.SpaceName, ri.UserId, false));
				inGroups.Add(NotificationHubGroups.SingleSpaceAllTasksComputationsByADUserEventsGroup(failedComputation.SpaceName, ri.UserId, true));
			}

			var notification = new FailedComputationAppearedNotification
			{
				SpaceName = failedComputation.SpaceName,
				FailedComputation = dto
			};

			QueueNotificationGroups(inGroups, Notifications.FailedComputationAppeared, notification);
		}

		/// <summary>
		/// An empty array returns without queuing anything. Otherwise each failed computation gets
		/// its own notification that holds a single id, even when several share a space. For
		/// example, three failures, two of them started by real users, produce three notifications
		/// with group lists of four, four and two names.
		/// </summary>
		public void FailedComputationsDisappeared(FailedComputation[] failedComputations)
		{
			if (failedComputations is null) throw new ArgumentNullException(nameof(failedComputations));
			if (!failedComputations.Any()) return;

			// Two parallel lists, group sets and notifications, are filled in the same iteration,
			// so index i in one always belongs with index i in the other.
			var inGroups = new List<List<string>>();
			var notifications = new List<FailedComputationsDisappearedNotification>();
			foreach (var failedComputation in failedComputations)
			{
				var ig = new List<string>()
				{
					NotificationHubGroups.SingleSpaceAllTasksComputationsEventsGroup(failedComputation.SpaceName, false),
					NotificationHubGroups.SingleSpaceAllTasksComputationsEventsGroup(failedComputation.SpaceName, true)
				};
				if (failedComputation.InitiatorContext.UserIdentity is RealUserIdentity ri)
				{
					ig.Add(NotificationHubGroups.SingleSpaceAllTasksComputationsByADUserEventsGroup(failedComputation.SpaceName, ri.UserId, false));
					ig.Add(NotificationHubGroups.SingleSpaceAllTasksComputationsByADUserEventsGroup(failedComputation.SpaceName, ri.UserId, true));
				}
				inGroups.Add(ig);
				
				var notification = new FailedComputationsDisappearedNotification
				{
					SpaceName = failedComputation.SpaceName,
					FailedComputationsIds = new[] { failedComputation.ComputationId }
				};
				notifications.Add(notification);
			}
			// This relies on both lists having equal length, which holds because the loop above
			// adds exactly one entry to each per input item.
			for (int i = 0; i < inGroups.Count; i++)
			{
				QueueNotificationGroups(inGroups[i], Notifications.FailedComputationsDisappeared, notifications[i]);
			}
		}

		/// <summary>
		/// The groups are the union of the resolver results for the false and true flags; Distinct
		/// removes names that both calls return, so each group appears once in the target list. The
		/// DTO is built with retrying state support turned on.
		/// </summary>
		public void ComputationAppeared(Computation computation)
		{
			if (computation is null) throw new ArgumentNullException(nameof(computation));

			var notification = new ComputationAppearedNotification
			{
				SpaceName = computation.SpaceName,
				Computation = ComputationItemDtoBuilder.ToDto(computation, retryingStateSupported: true),
				Causality = CausalityIdDtoBuilder.ToDto(computation)
			};

			var inGroups = _computationNotificationsGroupsResolver
				.ResolveComputationNotificationGroups(computation, false)
				.Concat(_computationNotificationsGroupsResolver
					.ResolveComputationNotificationGroups(computation, true)
				).Distinct().ToList();

			QueueNotificationGroups(inGroups, Notifications.ComputationAppeared, notification);
		}

		/// <summary>
		/// The new state is passed in separately and combined with the computation's DataTracker to
		/// build the state DTO. Targets are resolved the same way as in ComputationAppeared, so the
		/// same groups get every stage of a computation.
		/// </summary>
		public void ComputationStateChanged(Computation computation, ComputationState newState)
		{
			if (computation is null) throw new ArgumentNullException(nameof(computation));

			var notification = new ComputationStateChangedNotification
			{
				SpaceName = computation.SpaceName,
				ComputationId = computation.ComputationId,
				EventSource = RunSessionSourceDtoBuilder.ToDto(computation.RunSessionSourceType),
				State = ComputationStateDtoBuilder.ToDto(newState, computation.DataTracker, true),
				Causality = CausalityIdDtoBuilder.ToDto(computation)
			};

			var inGroups = _computationNotificationsGroupsResolver
				.ResolveComputationNotificationGroups(computation, false)
				.Concat(_computationNotificationsGroupsResolver
					.ResolveComputationNotificationGroups(computation, true)
				).Distinct().ToList();

			QueueNotificationGroups(inGroups, Notifications.ComputationStateChanged, notification);
		}

		/// <summary>
		/// The status text is copied into the payload as given, along with the run session source
		/// and causality id; group resolution matches the other computation events.
		/// </summary>
		public void ComputationStatusTextChanged(Computation computation, string statusTextValue)
		{
			if (computation is null) throw new ArgumentNullException(nameof(computation));

			var notification = new ComputationStatusTextChangedNotification
			{
				SpaceName = computation.SpaceName,
				ComputationId = computation.ComputationId,
				EventSource = RunSessionSourceDtoBuilder.ToDto(computation.RunSessionSourceType),
				StatusText = statusTextValue,
				Causality = CausalityIdDtoBuilder.ToDto(computation)
			};

			var inGroups = _computationNotificationsGroupsResolver
				.ResolveComputationNotificationGroups(computation, false)
				.Concat(_computationNotificationsGroupsResolver
					.ResolveComputationNotificationGroups(computation, true)
				).Distinct().ToList();

			QueueNotificationGroups(inGroups, Notifications.ComputationStatusTextChanged, notification);
		}

		/// <summary>
		/// The payload holds identifiers only, with no computation DTO. The groups come from the
		/// same two-flag resolution, so clients that saw the computation appear also see it go.
		/// </summary>
		public void ComputationDisappeared(Computation computation)
		{
			if (computation is null) throw new ArgumentNullException(nameof(computation));

			var notification = new ComputationDisappearedNotification
			{
				SpaceName = computation.SpaceName,
				ComputationId = computation.ComputationId,
				EventSource = RunSessionSourceDtoBuilder.ToDto(computation.RunSessionSourceType),
				Causality = CausalityIdDtoBuilder.ToDto(computation)
			};

			var inGroups = _computationNotificationsGroupsResolver
				.ResolveComputationNotificationGroups(computation, false)
				.Concat(_computationNotificationsGroupsResolver
					.ResolveComputationNotificationGroups(computation, true)
				).Distinct().ToList();

			QueueNotificationGroups(inGroups, Notifications.ComputationDisappeared, notification);
		}

		/// <summary>
		/// The CRUD groups come from the module itself, and the endpoint DTO needs both the module
		/// and the endpoint, which is why both are null-checked before anything is queued.
		/// </summary>
		public void CustomApiServerEndpointCreated(
			ApiServerModule apiServerModule,
			ApiServerEndpoint apiServerEndpoint
		)
		{
			if (apiServerModule is null) throw new ArgumentNullException(nameof(apiServerModule));
			if (apiServerEndpoint is null) throw new ArgumentNullException(nameof(apiServerEndpoint));

			var inGroup = _customApiServerNotificationsGroupResolver.ResolveForCrudEvents(apiServerModule);
			var apiServerEndpointDto = _customApiEndpointDtoBuilder.ToDto(apiServerModule, apiServerEndpoint);
			var notification = new ApiServerEndpointAddedNotification
			{
				SpaceName = apiServerModule.SpaceName,
				Endpoint = apiServerEndpointDto
			};

			QueueNotificationGroups(inGroup, Notifications.ApiServerEndpointAdded, notification);
		}

		/// <summary>
		/// Uses the same module-based groups and DTO builder as the create method, so the same
		/// subscribers see both additions and edits.
		/// </summary>
		public void CustomApiServerEndpointUpdated(
			ApiServerModule apiServerModule,
			ApiServerEndpoint apiServerEndpoint
		)
		{
			if (apiServerModule is null) throw new ArgumentNullException(nameof(apiServerModule));
			if (apiServerEndpoint is null) throw new ArgumentNullException(nameof(apiServerEndpoint));

			var inGroup = _customApiServerNotificationsGroupResolver.ResolveForCrudEvents(apiServerModule);
			var apiServerEndpointDto = _customApiEndpointDtoBuilder.ToDto(apiServerModule, apiServerEndpoint);
			var notification = new ApiServerEndpointUpdatedNotification
			{
				SpaceName = apiServerModule.SpaceName,
				Endpoint = apiServerEndpointDto
			};
		
			QueueNotificationGroups(inGroup, Notifications.ApiServerEndpointUpdated, notification);
		}

		/// <summary>
		/// Only the endpoint id is sent, converted with AsString, since the endpoint no longer
		/// needs to be mapped to a DTO.
		/// </summary>
		public void CustomApiServerEndpointDeleted(
			ApiServerModule apiServerModule,
			ApiEndpointId apiEndpointId
		)
		{
			if (apiServerModule is null) throw new ArgumentNullException(nameof(apiServerModule));

			var inGroup = _customApiServerNotificationsGroupResolver.ResolveForCrudEvents(apiServerModule);
			var notification = new ApiServerEndpointDeletedNotification
			{
				SpaceName = apiServerModule.SpaceName,
				EndpointId = apiEndpointId.AsString()
			};

			QueueNotificationGroups(inGroup, Notifications.ApiServerEndpointDeleted, notification);
		}

		/// <summary>
		/// This overload of the resolver takes just the space name. All changed endpoint metrics
		/// are turned into patch DTOs and sent together in one mass-patch notification rather than
		/// one per endpoint.
		/// </summary>
		public void CustomApiServerMetricsChanged(
			string spaceName,
			List<EndpointMetricsChangedEventData> changedMetrics
		)
		{
			if (spaceName is null) throw new ArgumentNullException(nameof(spaceName));

			var inGroup = _customApiServerNotificationsGroupResolver.ResolveForCrudEvents(spaceName);
			var patches = CustomApiEndpointPatchDtoBuilder.ToDto(changedMetrics);
			var notification = new ApiServerEndpointsMassPatchedNotification
			{
				SpaceName = spaceName,
				Items = patches
			};
		
			QueueNotificationGroups(inGroup, Notifications.ApiServerEndpointsMassPatched, notification);
		}

		/// <summary>
		/// Carries only the space name and goes to the same CRUD groups as the endpoint events for
		/// that space.
		/// </summary>
		public void CustomApiServerEnvironmentChanged(string spaceName)
		{
			if (spaceName is null) throw new ArgumentNullException(nameof(spaceName));

			var inGroup = _customApiServerNotificationsGroupResolver.ResolveForCrudEvents(spaceName);
			var notification = new ApiServerEnvironmentChangedNotification()
			{
				SpaceName = spaceName
			};

			QueueNotificationGroups(inGroup, Notifications.ApiServerEnvironmentChanged, notification);
		}

		/// <summary>
		/// The whole dashboard is converted and sent to the run-as accounts group;
		/// ComputingAgentChanged below uses that same group.
		/// </summary>
		public void RunAsAccountsDashboardChanged(RunAsAccountsDashboard updated)
		{
			var dtoDashboard = RunAsAccountDtoBuilder.ToDto(updated);
			var notification = new RunAsAccountsDashboardChangedNotification { Dashboard = dtoDashboard };
			var group = NotificationHubGroups.RunAsAccountsEvents();
			QueueNotificationGroup(group, Notifications.RunAsAccountsDashboardChanged, notification);
		}

		/// <summary>
		/// The signature is passed to the DTO builder together with the dashboard data, so both end
		/// up in the dashboard DTO.
		/// </summary>
		public void DynamicLicensesDashboardChanged(LicensesDashboard dashboardData, string signature)
		{
			var dto = DynamicLicensesDashboardDtoBuilder.ToDto(dashboardData, signature);
			var notification = new DynamicLicensesDashboardChangedNotification()
			{
				Dashboard = dto
			};
			var group = NotificationHubGroups.DynamicLicensesEvents();
			QueueNotificationGroup(group, Notifications.DynamicLicensesDashboardChanged, notification);
		}

		/// <summary>
		/// Generic over the feature state type, so any space feature change maps through one patch
		/// builder. It goes to the spaces admin group, the same group SpacesDashboardChanged uses.
		/// </summary>
		public void SpaceStateChanged<T>(SpaceFeatureStateChangedData<T> data)
		{
			var dto = SpaceConfigurationFeaturesStatePatchDtoBuilder.ToDto(data);
			var notification = new SpaceStateChangedNotification()
			{
				SpaceName = data.spaceName,
				DocumentPatch = dto
			};
			var group = NotificationHubGroups.SpacesAdminEvents();
			QueueNotificationGroup(group, Notifications.SpaceStateChanged, notification);
		}

		/// <summary>
		/// The parameter and builder types are written with partial namespaces because the imported
		/// namespace Morph.Server.BusinessLogic.Services.AdminDashboard has the same name as the
		/// AdminDashboard class inside it.
		/// </summary>
		public void AdminDashboardChanged(BusinessLogic.Services.AdminDashboard.AdminDashboard dashboard)
		{
			var dtoDashboard = DtoBuilders.V1.AdminDashboard.AdminDashboardDtoBuilder.ToDto(dashboard);
			var notification = new AdminDashboardChangedNotification() { Dashboard = dtoDashboard };
			var group = NotificationHubGroups.AdminDashboardEvents();
			QueueNotificationGroup(group, Notifications.AdminDashboardChanged, notification);
		}

		/// <summary>
		/// A single agent change is mapped with a RunAsAccountDtoBuilder overload and sent to the
		/// run-as accounts group instead of a group of its own.
		/// </summary>
		public void ComputingAgentChanged(IComputingAgent updated)
		{
			var dtoWorker = RunAsAccountDtoBuilder.ToDto(updated);
			var notification = new ComputingAgentChangedNotification { Agent = dtoWorker };
			var group = NotificationHubGroups.RunAsAccountsEvents();
			QueueNotificationGroup(group, Notifications.ComputingAgentChanged, notification);
		}

		/// <summary>
		/// The full spaces dashboard is converted and sent to the spaces admin group.
		/// </summary>
		public void SpacesDashboardChanged(SpacesDashboard updated)
		{
			var dtoDashboard = SpacesDashboardDtoBuilder.ToDto(updated);
			var notification = new SpacesDashboardChangedNotification { Dashboard = dtoDashboard };
			var group = NotificationHubGroups.SpacesAdminEvents();
			QueueNotificationGroup(group, Notifications.SpacesDashboardChanged, notification);
		}

		/// <summary>
		/// The notification has no fields; it only tells the user sessions admin group that the
		/// list changed.
		/// </summary>
		public void UserSessionsListChanged()
		{
			var notification = new UserSessionsListChangedNotification();
			var group = NotificationHubGroups.UserSessionsAdminEvents();
			QueueNotificationGroup(group, Notifications.UserSessionsListChanged, notification);
		}

		/// <summary>
		/// Web execution events use the resolver's execution group set for the space, which can
		/// differ from the CRUD groups used by WebTasksCollectionChanged.
		/// </summary>
		public void WebExecutionAppeared(string spaceName, WebTaskExecution webTaskExecution)
		{
			if (webTaskExecution is null) throw new ArgumentNullException(nameof(webTaskExecution));

			var webTaskExecutionDto = WebTaskExecutionDtoMapper.ToDto(webTaskExecution);
			var inGroups = _webAutomationNotificationsGroupResolver.ResolveForWebExecutionEvents(spaceName);

			var notification = new WebExecutionAppearedNotification
			{
				SpaceName = spaceName,
				WebTaskExecution = webTaskExecutionDto
		    };

		    QueueNotificationGroups(inGroups, Notifications.WebExecutionAppeared, notification);
		}

		/// <summary>
		/// Only the mapped state and the execution id are sent, not the full execution DTO.
		/// </summary>
		public void WebExecutionStateChanged(string spaceName, WebTaskExecution webTaskExecution)
		{
			if (webTaskExecution is null) throw new ArgumentNullException(nameof(webTaskExecution));

			var stateDto = WebTaskExecutionStateDtoMapper.ToDto(webTaskExecution.State);
			var inGroups = _webAutomationNotificationsGroupResolver.ResolveForWebExecutionEvents(spaceName);
			var executionId = webTaskExecution.ExecutionId.AsString();

			var notification = new WebExecutionStateChangedNotification
			{
				SpaceName = spaceName,
				ExecutionId = executionId,
				State = stateDto
			};

			QueueNotificationGroups(inGroups, Notifications.WebExecutionStateChanged, notification);
		}

		/// <summary>
		/// The status text is read from the execution object itself rather than passed in
		/// separately, as it is for computations.
		/// </summary>
		public void WebExecutionStatusTextChanged(string spaceName, WebTaskExecution webTaskExecution)
		{
			if (webTaskExecution is null) throw new ArgumentNullException(nameof(webTaskExecution));

			var inGroups = _webAutomationNotificationsGroupResolver.ResolveForWebExecutionEvents(spaceName);
			var executionId = webTaskExecution.ExecutionId.AsString();
			var statusText = webTaskExecution.StatusText;

			var notification = new WebExecutionStatusTextChangedNotification
			{
				SpaceName = spaceName,
				ExecutionId = executionId,
				StatusText = statusText
			};

			QueueNotificationGroups(inGroups, Notifications.WebExecutionStatusTextChanged, notification);
		}

		/// <summary>
		/// The payload identifies the execution only by space name and string id.
		/// </summary>
		public void WebExecutionDisappeared(string spaceName, WebTaskExecution webTaskExecution)
		{
			if (webTaskExecution is null) throw new ArgumentNullException(nameof(webTaskExecution));

			var inGroups = _webAutomationNotificationsGroupResolver.ResolveForWebExecutionEvents(spaceName);
			var executionId = webTaskExecution.ExecutionId.AsString();

			var notification = new WebExecutionDisappearedNotification
			{
				SpaceName = spaceName,
				ExecutionId = executionId,
			};

			QueueNotificationGroups(inGroups, Notifications.WebExecutionDisappeared, notification);
		}

		/// <summary>
		/// Uses the resolver's CRUD groups for the space and carries only the space name.
		/// </summary>
		public void WebTasksCollectionChanged(string spaceName)
		{
			var inGroups = _webAutomationNotificationsGroupResolver.ResolveForCrudEvents(spaceName);
			var notification = new WebTasksCollectionChangedNotification() { SpaceName = spaceName };
			QueueNotificationGroups(inGroups, Notifications.WaWebTasksCollectionChanged, notification);
		}

		/// <summary>
		/// Shares the CRUD groups with WebTasksCollectionChanged, so the same subscribers see both
		/// kinds of change.
		/// </summary>
		public void WebAutomationEnvironmentChanged(string spaceName)
		{
			var inGroup = _webAutomationNotificationsGroupResolver.ResolveForCrudEvents(spaceName);
			var notification = new WebAutomationEnvironmentChangedNotification()
			{
				SpaceName = spaceName
			};

			QueueNotificationGroups(inGroup, Notifications.WaEnvironmentChanged, notification);
		}

		/// <summary>
		/// The only method that targets a single connection id instead of a group; the payload is
		/// empty and the client method alone carries the meaning.
		/// </summary>
		public void ServerForceLogout(string connectionId)
		{
			var notification = new ServerForceLogoutNotification();
			QueueConnectionNotification(connectionId, Notifications.ServerForceLogout, notification);
		}

		/// <summary>
		/// The group is derived from the user id, so every connection in that user's group is told
		/// that the profile changed, and the id is also sent as a string.
		/// </summary>
		public void UserProfileChanged(UserId userId)
		{
			var notification = new UserProfileChangedNotification
			{
				UserId = userId.AsString()
			};

			var group = NotificationHubGroups.UserEvents(userId);

			QueueNotificationGroup(group, Notifications.UserProfileChanged, notification);
		}
	}
}
