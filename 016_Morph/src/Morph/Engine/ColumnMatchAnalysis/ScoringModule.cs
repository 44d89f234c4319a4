/*
 * Joins two scoring steps, each mapping a ScoredFieldMatch to an optional ScoredFieldMatch, into
 * one function value of the same type by keeping both inside a Composed closure.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Morph.Engine.ColumnMatchAnalysis
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class ScoringModule
  {
    /// <summary>
    /// The counts {1, 1} let F# callers see compose as curried, taking fn1 and fn2 as two separate
    /// one-argument applications.
    /// </summary>
    [CompilationArgumentCounts(new int[] {1, 1})]
    public static FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>> compose(FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>> fn1, FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>> fn2)
    {
      // Argument order is preserved: fn1 becomes constructor parameter a and fn2 becomes b.
      return new ScoringModule.Composed(fn1, fn2);
    }

    [Serializable]
    internal sealed class Composed : FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>
    {
      /// <summary>
      /// Both fields are set only in the constructor shown and keep the two functions compose
      /// received.
      /// </summary>
      public FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>> fn1;
      public FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>> fn2;

      [DebuggerNonUserCode]
      internal Composed(FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>> a, FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>> b)
      {
        this.fn1 = a;
        this.fn2 = b;
      }
    }
  }
}
