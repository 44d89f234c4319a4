/*
 * Keeps pending candidates in a FIFO queue, indexes them in a dictionary keyed by object, and
 * carries a lock object and a queue name.
 */
namespace Morph.DataServices {
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Runtime.CompilerServices;
  using Microsoft.FSharp.Core;

  // Summary:
  //     A queue of candidate items all with the same key, used for deduplication.
  [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
  internal sealed partial class ResourceQueue<AccessResult> {
    internal object lockObject = new object();

    internal Queue<Candidate<AccessResult>> queue = new Queue<Candidate<AccessResult>>();

    internal Dictionary<object, Candidate<AccessResult>> candidatesInQueue = new Dictionary<object, Candidate<AccessResult>>();

    [DebuggerNonUserCode]
    internal string GetQueueName() {
      return this.queueName;
    }

    /// <summary>
    /// Reports empty only when both collections have zero entries; a nonzero dictionary count
    /// returns false without looking at the queue.
    /// </summary>
    internal bool IsEmpty() {
      if (this.candidatesInQueue.Count == 0) {
        return this.queue.Count == 0;
      }
      return false;
    }

    internal string queueName;
  }
}
