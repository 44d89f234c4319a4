/*
 * A function object that removes one given object from a resource queue's candidatesInQueue
 * collection.
 */
#nullable disable
namespace FieldProfiling
{
  using System;
  using System.Diagnostics;
  using Microsoft.FSharp.Core;
  using Morph.DataServices;

  internal static partial class ResourceHelpers
  {
    [Serializable]
    internal sealed class CandidateRemover<AccessResult> : FSharpFunc<object, Unit>
    {
      public ResourceQueue<AccessResult> @this;

      [DebuggerNonUserCode]
      internal CandidateRemover(ResourceQueue<AccessResult> @this) => this.@this = @this;

      public override Unit Invoke(object x)
      {
        // Removes by the object passed in, and the call returns null as F#'s unit value.
        this.@this.candidatesInQueue.Remove(x);
        return null;
      }
    }
  }
}
