using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Triggers
{
  public interface ITriggerDataPersistenceCoordinator
  {
    /// <summary>
    /// Records are keyed by the pair of trigger instance key and execution id; RememberAsync yields
    /// a Guid and TryRecallAsync takes a Guid etag.
    /// </summary>
    Task<Guid> RememberAsync(TriggerExecutorInstanceKey triggerInstanceKey, TriggerExecutionId triggerExecutionId, string data, CancellationToken ct);
    Task<DataStoreRecallResult> TryRecallAsync(TriggerExecutorInstanceKey triggerInstanceKey, TriggerExecutionId triggerExecutionId, Guid etag, CancellationToken ct);
    Task ForgetAsync(TriggerExecutorInstanceKey triggerInstanceKey, TriggerExecutionId triggerExecutionId, CancellationToken ct);
  }
}
