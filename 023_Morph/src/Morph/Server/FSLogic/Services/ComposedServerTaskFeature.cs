/*
 * Starts and stops the trigger subsystem as one unit. Start brings up the runtime service, then
 * passes the coordinator the cron and key trigger mappings read from the data store, and shutdown
 * reverses that order.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Services
{
    [Serializable]
    public class ComposedServerTaskFeature : IComposedServerTaskFeature
    {
        internal ITriggersRuntimeService triggersRuntimeService;

        internal ITaskTriggerCoordinator triggersOrchestrator;

        internal ITriggersDataStore triggersDataStore;

        internal ServerTasksRepository serverTasksRepository;

        public async Task StartAsync()
        {
            await triggersRuntimeService.StartAsync();
            // Runs only after the runtime service has finished starting.
            await triggersOrchestrator.StartAsync(triggersDataStore.GetCronTriggerMappings(),
                triggersDataStore.GetTriggerKeyMappings());
        }

        public async Task ShutdownAsync()
        {
            // The coordinator stops first, the reverse of the start order.
            await triggersOrchestrator.ShutdownAsync();
            await triggersRuntimeService.ShutdownAsync();
        }
    }
}
