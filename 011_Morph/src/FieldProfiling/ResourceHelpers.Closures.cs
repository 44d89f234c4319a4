/*
 * Holds small function objects that settle pending candidates and shut down resource queues. One
 * fails a candidate with a stored exception, two filters select candidates by a cancelled-payload
 * set or by their own cancellation signal, one fails every queue in a map entry, and one disposes
 * a resource while swallowing errors. The static constructor creates the shared
 * SynchronizedResourceManager and then records its init state.
 */
#nullable disable
namespace FieldProfiling
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Threading;
  using Microsoft.FSharp.Core;
  using Morph.DataServices;

  internal static partial class ResourceHelpers
  {
    [Serializable]
    internal sealed class CandidateFailer<AccessResult> : FSharpFunc<Candidate<AccessResult>, Unit>
    {
      public Exception ex;

      [DebuggerNonUserCode]
      internal CandidateFailer(Exception ex) => this.ex = ex;

      /// <summary>
      /// Every candidate passed in gets the same captured exception on its completion source. The
      /// method returns null, which is F#'s runtime value for unit.
      /// </summary>
      public override Unit Invoke(Candidate<AccessResult> x)
      {
        x.CompletionSource.SetException(this.ex);
        return null;
      }
    }

    [Serializable]
    internal sealed class CancelledCandidateFilter<AccessResult> : FSharpFunc<Candidate<AccessResult>, bool>
    {
      public HashSet<object> cancelledCandidatesObjects;

      [DebuggerNonUserCode]
      internal CancelledCandidateFilter(HashSet<object> cancelledCandidatesObjects) => this.cancelledCandidatesObjects = cancelledCandidatesObjects;

      /// <summary>
      /// Returning true keeps the candidate. It is dropped only when its Payload is in the
      /// cancelled set, matched with HashSet's equality.
      /// </summary>
      public override bool Invoke(Candidate<AccessResult> x) => !this.cancelledCandidatesObjects.Contains(x.Payload);
    }

    [Serializable]
    internal sealed partial class ResourceWorkerHolder
    {
      public ResourceWorker @this;

      public ResourceWorkerHolder(ResourceWorker @this) => this.@this = @this;
    }

    [Serializable]
    internal sealed class CancelledTokenPredicate<AccessResult> : FSharpFunc<Candidate<AccessResult>, bool>
    {
      [DebuggerNonUserCode]
      internal CancelledTokenPredicate()
      {
      }

      internal static readonly ResourceHelpers.CancelledTokenPredicate<AccessResult> Instance = new ResourceHelpers.CancelledTokenPredicate<AccessResult>();

      /// <summary>
      /// Is true once the candidate's own signal has been cancelled. It is stateless, so there is
      /// one Instance per AccessResult type.
      /// </summary>
      public override bool Invoke(Candidate<AccessResult> x) => x.CancellationSignal.IsCancellationRequested;
    }

    [Serializable]
    internal sealed partial class ResourceInfoPredicate : FSharpFunc<KeyValuePair<string, ResourceInfo>, bool>
    {
      [DebuggerNonUserCode]
      internal ResourceInfoPredicate()
      {
      }

      internal static readonly ResourceHelpers.ResourceInfoPredicate Instance = new ResourceHelpers.ResourceInfoPredicate();
    }

    [Serializable]
    internal sealed class QueueExceptionSetter<AccessResult> : FSharpFunc<KeyValuePair<string, ResourceQueue<AccessResult>>, Unit>
    {
      public Exception ex;

      [DebuggerNonUserCode]
      internal QueueExceptionSetter(Exception ex) => this.ex = ex;

      public override Unit Invoke(KeyValuePair<string, ResourceQueue<AccessResult>> arg)
      {
        // Fails every candidate in the entry's queue through FailAll with the captured exception,
        // and the key is not used.
        arg.Value.FailAll(this.ex);
        return null;
      }
    }

    [Serializable]
    internal sealed class ResourceInfoDisposer : FSharpFunc<ResourceInfo, Unit>
    {
      [DebuggerNonUserCode]
      internal ResourceInfoDisposer()
      {
      }

      internal static readonly ResourceHelpers.ResourceInfoDisposer Instance = new ResourceHelpers.ResourceInfoDisposer();

      public override Unit Invoke(ResourceInfo arg)
      {
        // Any exception from Dispose is swallowed, so disposing one resource never throws to the
        // caller.
        try
        {
          ((IDisposable) arg).Dispose();
        }
        catch (Exception)
        {
        }
        return null;
      }
    }
  }

  internal static partial class ResourceHelpers
  {
    static ResourceHelpers()
    {
      SynchronizedResourceManager.instance = new SynchronizedResourceManager(TimeSpan.FromSeconds(1.0), 60, 600);
      // The state is written after instance is assigned, and with a volatile write, so a thread
      // that reads initState volatilely and sees this value also sees the new instance.
      Volatile.Write(ref SynchronizedResourceManager.initState, 6);
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int Marker;
  }
}
