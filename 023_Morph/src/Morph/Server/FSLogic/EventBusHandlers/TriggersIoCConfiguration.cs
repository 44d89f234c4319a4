using System;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.FSLogic.Triggers.Executors;
using Morph.Server.FSLogic.Triggers.HostedExecutors;
using Morph.Server.FSLogic.Triggers.ListenerHost;
using Morph.Server.FSLogic.Triggers.PollerHost;

namespace Morph.Server.FSLogic.EventBusHandlers
{
    /// <summary>
    /// Registers the trigger host of a computing agent: the executors hosting service, which takes the
    /// server's trigger host commands and runs the pollers and listeners they name.
    /// </summary>
    public static class TriggersIoCConfiguration
    {
        /// <summary>
        /// Registers the hosting service once, behind both its interfaces, then lets the agent add its
        /// own trigger host services (response sender, outbound messages, data store client) and the
        /// executors they use through <paramref name="configureAgentServices"/>.
        /// </summary>
        public static IServiceCollection AddTriggersAgentIoCConfiguration(IServiceCollection services, Action<IServiceCollection> configureAgentServices)
        {
            services.AddSingleton<TriggerExecutorsHostingService>();
            services.AddSingleton<ITriggerExecutorsHostingService>(sp => sp.GetRequiredService<TriggerExecutorsHostingService>());
            services.AddSingleton<ITriggerHostCommandReceiver>(sp => sp.GetRequiredService<TriggerExecutorsHostingService>());
            configureAgentServices(services);
            return services;
        }

        /// <summary>
        /// Registers the poller and listener executor factories the hosting service builds its
        /// executors with, and what they build the executors' contexts with: one status notifier
        /// factory behind both its interfaces, and the pollers' data store client factory.
        /// </summary>
        public static IServiceCollection AddTriggerExecutors(IServiceCollection services)
        {
            services.AddSingleton<HostedExecutorStatusNotifierFactory>();
            services.AddSingleton<IPollerStatusNotifierFactory>(sp => sp.GetRequiredService<HostedExecutorStatusNotifierFactory>());
            services.AddSingleton<IListenerStatusNotifierFactory>(sp => sp.GetRequiredService<HostedExecutorStatusNotifierFactory>());
            services.AddSingleton<IPollerDataStoreClientFactory, PollerDataStoreClientFactory>();
            services.AddSingleton<IPollerExecutorFactory, PollerExecutorFactory>();
            services.AddSingleton<IListenerExecutorFactory, ListenerExecutorFactory>();
            return services;
        }
    }
}
