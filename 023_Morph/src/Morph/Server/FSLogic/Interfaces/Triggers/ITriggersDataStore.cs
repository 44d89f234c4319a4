/*
 * Declares storage of raw strings per trigger and execution. RememberAsync stores one and returns
 * a Guid; TryRecallAsync takes the same pair of ids plus a Guid etag and yields a
 * DataStoreRecallResult; RemoveAsync takes only the trigger id.
 */
using System;
using System.Threading;

using System.Threading.Tasks;

using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Interfaces.Triggers
{
    public interface ITriggersDataStore
    {
        ValueTask<Guid> RememberAsync(CompositeTriggerSourceId triggerHookId, TriggerExecutionId triggerExecutionId, string rawString, CancellationToken ct);
        ValueTask<DataStoreRecallResult> TryRecallAsync(CompositeTriggerSourceId triggerHookId, TriggerExecutionId triggerExecutionId, Guid etag, CancellationToken ct);
        ValueTask RemoveAsync(CompositeTriggerSourceId triggerHookId, CancellationToken ct);
        Task InitializeAsync(IServerSpace space);
    }
}
