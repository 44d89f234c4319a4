using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.EventBusHandlers;
using Morph.Server.BusinessLogic.Services.Triggers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Triggers;
using Morph.Server.FSLogic.Triggers.Listener;
using Morph.Server.FSLogic.Triggers.Poller;
using Morph.Server.FSLogic.Triggers.Scheduler;

namespace Morph.Server.BusinessLogic.Services.SpaceTasks
{
    public static class SpaceTasksIocConfiguration
    {
        /// <summary>
        /// All three are singletons, so one orchestrator holds the feature state for every space
        /// and the service reads that same instance.
        /// </summary>
        public static IServiceCollection AddSpaceTask(this IServiceCollection services)
        {
            services.AddSingleton<ISpaceTasksServicesOrchestrator, SpaceTasksServicesOrchestrator>();
            services.AddSingleton<ISpaceTasksService, SpaceTasksService>();
            services.AddSingleton<IEventBusHandler, SpaceTasksConfigurationsEventHub>();
            // The task feature of each space takes a trigger coordinator and a triggers runtime of its own (made
            // per space), the coordinator a schedule controller of its own. A raised trigger starts its task through
            // the bound trigger hub, one triggering handler (with its mailbox) per space and task.
            services.AddTransient<ITaskTriggerCoordinator, TaskTriggerCoordinator>();
            services.AddTransient<ITriggersRuntimeService, TriggersRuntimeService>();
            services.AddTransient<IScheduleController, ScheduleController>();
            // Its listener and poller controllers (one each per coordinator) register the listeners and pollers on the
            // trigger host of a worker leased for the space, through the trigger host command dispatcher.
            services.AddTransient<IEventListenerController, ListenerController>();
            services.AddTransient<IPollerController, PollerController>();
            services.AddSingleton<ITriggerHostCommandDispatcher, TriggerHostCommandDispatcher>();
            services.AddSingleton<IBoundedTriggerTaskExecutor, BoundedTriggerTaskExecutor>();
            services.AddTransient<ITaskTriggeringHandler, TaskTriggeringHandler>();
            services.AddTransient<ITaskTriggerMailbox, TaskTriggerMailbox>();
            services.AddSingleton<IEventBusHandler, TaskBoundTriggerEventHub>();
            // The scheduler of the tasks' own schedules, with the hub that attaches the tasks of each space to it.
            services.AddSingleton<SchedulerManager>();
            services.AddSingleton<IEventBusHandler, SchedulerEventHub>();
            return services;
        }
    }
}
