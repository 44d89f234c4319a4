/*
 * Keeps the run-as accounts dashboard on clients current by reacting to space, memory, agent and
 * run-as account events. Events that can change the overall picture make HandleAsync rebuild the
 * whole dashboard from the dashboard service and push it. Agent status and job count changes
 * instead send only the affected computing agent. All of this work is synchronous, so the method
 * returns an already completed task.
 */
namespace Morph.Server.BusinessLogic.EventBusHandlers.SignalRNotification;

using Morph.Server.BusinessLogic.EventBusEvents.Agents;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.BusinessLogic.EventBusEvents.SelfCheck;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;

using System.Threading.Tasks;

/// <summary>
/// Listens for events which are required to handle updates on RunAsAccountsDashboard
/// </summary>
public sealed class RunAsAccountsDashboardSignalREventHub : QueuedSingleEventHandlerBase<EventBase>, IStopOnServerShutdown
{
    private readonly IRunAsAccountsDashboardService _runAsAccountsDashboardService;
    private readonly INotificationsService _notificationsService;

    public RunAsAccountsDashboardSignalREventHub(IMailboxQueue<EventBase> queue, IServerLogger directLogger,
        IEventBusService eventBus,
        IRunAsAccountsDashboardService runAsAccountsDashboardService,
        INotificationsService notificationsService) : base(queue, directLogger, eventBus)
    {
        _runAsAccountsDashboardService = runAsAccountsDashboardService;
        _notificationsService = notificationsService;
    }

    public override Task HandleAsync(EventBase message)
    {
        switch (message)
        {
            // Space lifecycle and configuration events change which spaces exist or how they are
            // set up, so the full dashboard is rebuilt and sent.
            case SpaceAppearedEvent:
            case SpaceDisappearedEvent:
            case SpaceConfigurationChangedEvent:
                var dashboard = _runAsAccountsDashboardService.GetDashboard();
                _notificationsService.RunAsAccountsDashboardChanged(dashboard);
                break;
            // Each RAM usage update and each agent collection change also causes a full rebuild
            // and send.
            case RAMUsageUpdatedEvent:
            case AgentsCollectionChangedEvent:
                var dashboard3 = _runAsAccountsDashboardService.GetDashboard();
                _notificationsService.RunAsAccountsDashboardChanged(dashboard3);
                break;
            // For status and job count changes only the single computing agent carried by the
            // event is pushed, so the dashboard service is not called.
            case AgentStatusChangedEvent agentStatusChangedEvent:
                _notificationsService.ComputingAgentChanged(agentStatusChangedEvent.ComputingAgent);
                break;
            case AgentJobsCountChangedEvent agentJobsCountChangedEvent:
                _notificationsService.ComputingAgentChanged(agentJobsCountChangedEvent.ComputingAgent);
                break;
            // A change to the run-as account collection rebuilds and sends the full dashboard, the
            // same way the space events do.
            case RunAsAccountCollectionChangedEvent:
                var dashboard2 = _runAsAccountsDashboardService.GetDashboard();
                _notificationsService.RunAsAccountsDashboardChanged(dashboard2);
                break;


        }

        return Task.CompletedTask;
    }

    public override Type[] KnownMessageTypes => new[] { typeof(SpaceAppearedEvent), typeof(SpaceDisappearedEvent), typeof(SpaceConfigurationChangedEvent), typeof(RAMUsageUpdatedEvent), typeof(AgentStatusChangedEvent), typeof(AgentsCollectionChangedEvent), typeof(AgentJobsCountChangedEvent), typeof(RunAsAccountCollectionChangedEvent) };
}
