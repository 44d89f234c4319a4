using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Triggers
{
    /// <summary>
    /// Keeps the data of the trigger executors (in the agents' trigger hosts or in the server) in the trigger data store
    /// of the executor's space, under the executor's trigger hook. A space whose tasks feature does not run has no
    /// store: remembering there fails, recalling finds nothing.
    /// </summary>
    public sealed class TriggerDataPersistenceCoordinator : ITriggerDataPersistenceCoordinator
    {
        private readonly ISpaceTasksService spaceTasksService;

        public TriggerDataPersistenceCoordinator(ISpaceTasksService spaceTasksService)
        {
            this.spaceTasksService = spaceTasksService;
        }

        public async Task<Guid> RememberAsync(TriggerExecutorInstanceKey triggerInstanceKey, TriggerExecutionId triggerExecutionId, string data, CancellationToken ct)
        {
            var feature = this.spaceTasksService.TryGetComposedServerTaskFeature(triggerInstanceKey.SpaceNameNormalized)
                ?? throw new InvalidOperationException($"The tasks of the space '{triggerInstanceKey.SpaceNameNormalized}' do not run");
            return await feature.Value.TriggersDataStore.RememberAsync(triggerInstanceKey.TriggerHookId, triggerExecutionId, data, ct).ConfigureAwait(false);
        }

        public async Task<DataStoreRecallResult> TryRecallAsync(TriggerExecutorInstanceKey triggerInstanceKey, TriggerExecutionId triggerExecutionId, Guid etag, CancellationToken ct)
        {
            var feature = this.spaceTasksService.TryGetComposedServerTaskFeature(triggerInstanceKey.SpaceNameNormalized);
            return feature == null
                ? DataStoreRecallResult.NoData
                : await feature.Value.TriggersDataStore.TryRecallAsync(triggerInstanceKey.TriggerHookId, triggerExecutionId, etag, ct).ConfigureAwait(false);
        }

        public async Task ForgetAsync(TriggerExecutorInstanceKey triggerInstanceKey, TriggerExecutionId triggerExecutionId, CancellationToken ct)
        {
            var feature = this.spaceTasksService.TryGetComposedServerTaskFeature(triggerInstanceKey.SpaceNameNormalized);
            if (feature != null)
            {
                await feature.Value.TriggersDataStore.RemoveAsync(triggerInstanceKey.TriggerHookId, ct).ConfigureAwait(false);
            }
        }
    }
}
