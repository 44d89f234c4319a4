using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using AuthorizationStateMachines;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Triggers
{
    /// <summary>
    /// The data triggers keep between their runs, in memory: one raw string per trigger hook. Each operation runs its
    /// state machine of TriggerStoreTasks, which completes at once.
    /// </summary>
    [Serializable]
    public sealed class TriggersDataStore : ITriggersDataStore
    {
        internal readonly ConcurrentDictionary<CompositeTriggerSourceId, string> dict = new ConcurrentDictionary<CompositeTriggerSourceId, string>();

        public ValueTask<Guid> RememberAsync(CompositeTriggerSourceId triggerHookId, TriggerExecutionId triggerExecutionId, string rawString, CancellationToken ct)
        {
            var stateMachine = default(TriggerStoreTasks.AddOrUpdateHookStateMachine);
            stateMachine.@this = this;
            stateMachine.triggerHookId = triggerHookId;
            stateMachine.rawString = rawString;
            stateMachine.Data.MethodBuilder = AsyncValueTaskMethodBuilder<Guid>.Create();
            stateMachine.Data.MethodBuilder.Start(ref stateMachine);
            return stateMachine.Data.MethodBuilder.Task;
        }

        public ValueTask<DataStoreRecallResult> TryRecallAsync(CompositeTriggerSourceId triggerHookId, TriggerExecutionId triggerExecutionId, Guid etag, CancellationToken ct)
        {
            var stateMachine = default(TriggerStoreTasks.LookupHookStateMachine);
            stateMachine.@this = this;
            stateMachine.triggerHookId = triggerHookId;
            stateMachine.Data.MethodBuilder = AsyncValueTaskMethodBuilder<DataStoreRecallResult>.Create();
            stateMachine.Data.MethodBuilder.Start(ref stateMachine);
            return stateMachine.Data.MethodBuilder.Task;
        }

        public ValueTask RemoveAsync(CompositeTriggerSourceId triggerHookId, CancellationToken ct)
        {
            var stateMachine = default(TriggerStoreTasks.RemoveHookStateMachine);
            stateMachine.@this = this;
            stateMachine.triggerHookId = triggerHookId;
            stateMachine.Data.MethodBuilder = AsyncValueTaskMethodBuilder.Create();
            stateMachine.Data.MethodBuilder.Start(ref stateMachine);
            return stateMachine.Data.MethodBuilder.Task;
        }

        public Task InitializeAsync(IServerSpace space)
        {
            var stateMachine = default(TriggerStoreTasks.NoOpStateMachine);
            stateMachine.Data.MethodBuilder = AsyncTaskMethodBuilder.Create();
            stateMachine.Data.MethodBuilder.Start(ref stateMachine);
            return stateMachine.Data.MethodBuilder.Task;
        }
    }
}
