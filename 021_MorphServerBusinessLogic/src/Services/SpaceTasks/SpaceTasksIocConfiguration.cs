using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.EventBusHandlers;
using Morph.Server.FSLogic.Interfaces;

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
            return services;
        }
    }
}
