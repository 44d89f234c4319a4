/*
 * Plugs the per-space task feature into the shared space-feature orchestration by supplying the
 * pieces the base class asks for: the starting module state, whether a space enables tasks, the
 * state-change events, the license answers and how a feature is built. Building a feature loads
 * the space's tasks and initializes its triggers data store, trigger coordinator and triggers
 * runtime. It then registers every task's triggers with the coordinator before returning the
 * composed feature.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Services;

namespace Morph.Server.BusinessLogic.Services.SpaceTasks
{
    public sealed class SpaceTasksServicesOrchestrator : BaseSpaceFeatureOrchestrator<
        TasksFeatureConfiguration, SpaceTasksFeatureModule,
        ComposedServerTaskFeature>, ISpaceTasksServicesOrchestrator
    {
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Returned as the maximum licensed space count, while GetLicenseErrors below reports no
        /// errors whatever the counts.
        /// </summary>
        private const int MaxLicensedSpaces = 100000;

        public SpaceTasksServicesOrchestrator(ISpacesService spacesService,
            IEventBusPipe<SpaceTasksServicesOrchestrator> pipe, 
            IServiceProvider serviceProvider) : base(spacesService,
            pipe, SpaceFeatureType.SpaceTasks)
        {
            _serviceProvider = serviceProvider;
            
        }

        /// <summary>
        /// A new module starts in Initializing, which the task service treats as unavailable until
        /// a feature is built.
        /// </summary>
        protected override SpaceTasksFeatureModule newFeatureModule_Initialized(IServerSpace space)
        {
            return new SpaceTasksFeatureModule(space.Name,
                SpaceFeatureState<ComposedServerTaskFeature>.Initializing);
        }

        protected override bool IsFeatureEnabled(ServerSpaceFeatures valueSpaceFeatures)
        {
            return valueSpaceFeatures.Tasks.IsEnabled;
        }

        protected override EventBase CreateChangedMultiEvent(
            SpaceFeatureStateChangedData<ComposedServerTaskFeature>[] change)
        {
            if (change == null) throw new ArgumentNullException(nameof(change));
            return new SpaceTasksFeatureMultiStateChanged(change);
        }

        protected override EventBase CreateChangedSingleEvent(SpaceFeatureStateChangedData<ComposedServerTaskFeature> change)
        {
            if (change == null) throw new ArgumentNullException(nameof(change));
            return new SpaceTasksFeatureStateChanged(change);
        }

        /// <summary>
        /// Order matters here. The data store is initialized first because the coordinator's
        /// initialization takes it, and triggers are configured only after both the coordinator and
        /// the runtime are initialized. The coordinator and runtime are resolved on each call, and
        /// their transient registration gives every space its own instances.
        /// </summary>
        protected override async Task<ComposedServerTaskFeature> CreateAndInitializeFeatureModelAsync(IServerSpace serverSpace)
        {
            var repository = new ServerTasksRepository(serverSpace.Name,serverSpace.SpaceStorageConfiguration);
            repository.SpaceTasks.LoadTasks();

            var dataStore = _serviceProvider.GetRequiredService<ITriggersDataStore>();
            await dataStore.InitializeAsync(serverSpace).ConfigureAwait(continueOnCapturedContext: false);
            var triggerCoordinator = _serviceProvider.GetRequiredService<ITaskTriggerCoordinator>();
            await triggerCoordinator.InitializeAsync(serverSpace,dataStore)
                .ConfigureAwait(continueOnCapturedContext: false);

            var triggersRuntime = _serviceProvider.GetRequiredService<ITriggersRuntimeService>();
            await triggersRuntime.Initialize(serverSpace).ConfigureAwait(continueOnCapturedContext: false);
            
            // Each task's full trigger list is configured in one call. CancellationToken.None
            // means this loading can't be cancelled, and an exception from any task ends the whole
            // build.
            foreach (var job in repository.SpaceTasks.Items)
            {
                var triggers = job.GetAllTriggers();
                await triggerCoordinator.ConfigureMany(job, triggers,CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false);
              
            }
            return new ComposedServerTaskFeature(repository, 
                triggerCoordinator,
                triggersRuntime,dataStore);
        }

        /// <summary>
        /// No license errors are reported, whatever the licensed and requested counts are.
        /// </summary>
        protected override string[] GetLicenseErrors(int licensedCount,int requestedCount)
        {
            return Array.Empty<string>();
        }

        protected override int GetMaxLicensedSpacesCount()
        {
            return MaxLicensedSpaces;
        }
    }
}
