/*
 * Holds the evaluation context, curried output callback and action from RunAsync as an F#
 * unit-to-Ply function, which runAsTask executes.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.Engine.Types;
using Ply;

internal static partial class CatalogItemActionMapper
{
  [Serializable]
  internal sealed partial class RunAsyncClosure : FSharpFunc<Microsoft.FSharp.Core.Unit, Ply<ActionResult>>
  {
    public EvaluationContext Context;
    /// <summary>
    /// Curried callback that takes a bool and then a string.
    /// </summary>
    public FSharpFunc<bool, FSharpFunc<string, Unit>> Report;
    public RetrieveCatalogItemAction Action;

    [DebuggerNonUserCode]
    internal RunAsyncClosure(EvaluationContext ctx, FSharpFunc<bool, FSharpFunc<string, Unit>> output, RetrieveCatalogItemAction act)
    {
      this.Context = ctx;
      this.Report = output;
      this.Action = act;
    }
  }
}
