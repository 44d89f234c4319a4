using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Services;

namespace App.Connectors;

// The steps of the journal's batch loop that JournalWorkflow.cs declares without their bodies: the awaited
// results (as the tree's other awaiting closures give them), and the attempt that writes one batch where
// the journal's mode says.
internal static partial class JournalWorkflow
{
  internal sealed partial class AwaitBackendResultStart
  {
    public override Ply<DatabaseBackedResult> Invoke(Unit unitVar) => new Ply<DatabaseBackedResult>(this.Awaiter.GetResult());
  }

  internal sealed partial class AwaitBackendResultRetry
  {
    public override Ply<DatabaseBackedResult> Invoke(Unit unitVar) => new Ply<DatabaseBackedResult>(this.Awaiter.GetResult());
  }

  internal sealed partial class AwaitBackendResultFallback
  {
    public override Ply<DatabaseBackedResult> Invoke(Unit unitVar) => new Ply<DatabaseBackedResult>(this.Awaiter.GetResult());
  }

  internal sealed partial class AwaitBackendResultCheck
  {
    public override Ply<DatabaseBackedResult> Invoke(Unit unitVar) => new Ply<DatabaseBackedResult>(this.Awaiter.GetResult());
  }

  internal sealed partial class AwaitBackendResultFinish
  {
    public override Ply<DatabaseBackedResult> Invoke(Unit unitVar) => new Ply<DatabaseBackedResult>(this.Awaiter.GetResult());
  }

  /// <summary>
  /// A write that leaves the mode as it is: the batch is consumed when it was stored.
  /// </summary>
  internal sealed partial class ConsumeBatchAfterAwait
  {
    public override Ply<Unit> Invoke(Unit unitVar)
    {
      _batchConsumed.contents = this.Awaiter.GetResult().IsEverythingOk;
      return TplPrimitives.zero;
    }
  }

  internal sealed partial class AwaitTaskStep
  {
    public override Ply<Unit> Invoke(Unit unitVar)
    {
      this.Awaiter.GetResult();
      return TplPrimitives.zero;
    }
  }

  /// <summary>
  /// Nothing is left to do after an attempt: the loop tests the consumed flag.
  /// </summary>
  internal sealed partial class ConsumeBatchFinalizer
  {
    public override Ply<Unit> Invoke(Unit unitVar) => TplPrimitives.zero;
  }

  internal sealed partial class ConsumeBatchExceptionHandler
  {
    internal ConsumeBatchExceptionHandler(ActionsJournalService @this, FSharpRef<FSharpOption<int>> _lastReportedErrorHash)
    {
      this.@this = @this;
      this._lastReportedErrorHash = _lastReportedErrorHash;
    }
  }

  internal sealed partial class ConsumeBatchBody
  {
    internal ConsumeBatchBody(ActionsJournalService @this, JournalEventFullRecord[] values, FSharpRef<bool> _batchConsumed, FSharpRef<FSharpOption<int>> _lastReportedErrorHash)
    {
      this.@this = @this;
      this.values = values;
      this._batchConsumed = _batchConsumed;
      this._lastReportedErrorHash = _lastReportedErrorHash;
    }
  }

  /// <summary>
  /// One attempt to write a batch, to the backend of the current mode, whose result the Apply helpers
  /// map onto the consumed flag and the next mode: the internal database (a run of failures puts the
  /// journal in its retry mode, a success in retry mode back to normal), the external one (a run of
  /// failures falls back to the internal one), the internal one in place of the external. Without a
  /// database (not configured, failed start) the attempt waits and fails.
  /// </summary>
  [Serializable]
  internal sealed class ConsumeBatchAttempt : FSharpFunc<Unit, Ply<Unit>>
  {
    public ActionsJournalService @this;
    public JournalEventFullRecord[] values;
    public FSharpRef<bool> _batchConsumed;

    internal ConsumeBatchAttempt(ActionsJournalService @this, JournalEventFullRecord[] values, FSharpRef<bool> _batchConsumed)
    {
      this.@this = @this;
      this.values = values;
      this._batchConsumed = _batchConsumed;
    }

    public override Ply<Unit> Invoke(Unit unitVar)
    {
      TaskAwaiter awaiter = attemptAsync().GetAwaiter();
      if (awaiter.IsCompleted)
      {
        awaiter.GetResult();
        return TplPrimitives.zero;
      }
      return TplPrimitives.Binder<Unit>.Await<TaskAwaiter, Unit>(ref awaiter, new AwaitTaskStep(awaiter));
    }

    private async Task attemptAsync()
    {
      switch (@this.CurrentMode)
      {
        case Mode.InternalNormalBackend normal:
          ApplyBatchResultInternalRetry(@this, normal._internalBackend, _batchConsumed, await normal._internalBackend.AddEventsAsync(values, CancellationToken.None));
          break;
        case Mode.InternalRetryMode retry:
          ApplyBatchResultInternalNormal(@this, retry._internalBackend, _batchConsumed, await retry._internalBackend.AddEventsAsync(values, CancellationToken.None));
          break;
        case Mode.ExternalOdbcBackend external:
          ApplyBatchResultExternal(@this, external._internalBackend, external._externalBackend, _batchConsumed, await external._externalBackend.AddEventsAsync(values, CancellationToken.None));
          break;
        case Mode.ExternalFallbackBackend fallback:
          ApplyBatchResultInternalRetry(@this, fallback._internalBackend, _batchConsumed, await fallback._internalBackend.AddEventsAsync(values, CancellationToken.None));
          break;
        default:
          await Task.Delay(@this.retryInterval);
          throw new InvalidOperationException("The actions journal has no database to write to.");
      }
    }
  }
}
