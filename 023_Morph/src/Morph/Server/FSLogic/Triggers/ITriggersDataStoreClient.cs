using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Triggers
{
  public interface ITriggersDataStoreClient
  {
    Task<Guid> RememberAsync(TriggerExecutorInstanceKey triggerInstanceId, TriggerExecutionId triggerExecutionId, string rawString, CancellationToken ct);
    Task ForgetAsync(TriggerExecutorInstanceKey triggerInstanceId, TriggerExecutionId triggerExecutionId, CancellationToken ct);
    Task<DataStoreRecallResult> TryRecall(TriggerExecutorInstanceKey triggerInstanceId, TriggerExecutionId triggerExecutionId, Guid etag, CancellationToken ct);
  }
}
