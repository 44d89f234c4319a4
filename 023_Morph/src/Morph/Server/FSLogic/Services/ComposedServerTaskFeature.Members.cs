using System;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// The task feature of a space as the task services orchestrator composes it (its repository, trigger
    /// coordinator, trigger runtime and trigger store). The copy in ComposedServerTaskFeature.cs is of
    /// another version: it starts the coordinator with mappings of the trigger store that the built store
    /// has not; the orchestrator starts the pieces itself, so this one only shuts them down.
    /// </summary>
    [Serializable]
    public class ComposedServerTaskFeature : IComposedServerTaskFeature
    {
        internal ITriggersRuntimeService triggersRuntimeService;

        internal ITaskTriggerCoordinator triggersOrchestrator;

        internal ITriggersDataStore triggersDataStore;

        internal ServerTasksRepository serverTasksRepository;

        public ComposedServerTaskFeature(ServerTasksRepository serverTasksRepository, ITaskTriggerCoordinator triggersOrchestrator,
            ITriggersRuntimeService triggersRuntimeService, ITriggersDataStore triggersDataStore)
        {
            this.serverTasksRepository = serverTasksRepository;
            this.triggersOrchestrator = triggersOrchestrator;
            this.triggersRuntimeService = triggersRuntimeService;
            this.triggersDataStore = triggersDataStore;
        }

        public IServerTasksRepository ServerTasksRepository => serverTasksRepository;

        public ITaskTriggerCoordinator TriggersCoordinator => triggersOrchestrator;

        public ITriggersRuntimeService TriggersRuntimeService => triggersRuntimeService;

        public ITriggersDataStore TriggersDataStore => triggersDataStore;

        public async Task ShutdownAsync()
        {
            // The coordinator stops before the runtime it was started on.
            await triggersOrchestrator.ShutdownAsync();
            await triggersRuntimeService.ShutdownAsync();
        }
    }
}
