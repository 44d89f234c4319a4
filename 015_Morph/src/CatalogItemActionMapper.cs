/*
 * Turns a catalog retrieval result into an ActionResult and starts a retrieve-catalog-item action
 * as a Task. BuildActionResult covers the two retrieval shapes. A dataset supplies new fields, and
 * a transparent result keeps the action's first input fields. Both carry the retrieval warnings in
 * an already-completed Ply. RunAsync packs its arguments into RunAsyncClosure and hands it to
 * Ply's runAsTask. RetrieveContinuation pairs the action with an awaiter for a pending
 * RetrievalResult.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;
using Ply;
using static Ply.TplPrimitives;

internal static partial class CatalogItemActionMapper
{
  internal static Ply<ActionResult> BuildActionResult(RetrieveCatalogItemAction act, RetrievalResult retrievalResult)

  {
    // Any result that is not Transparent is cast to Dataset, so a third kind of result would throw
    // InvalidCastException here.
    if (!(retrievalResult is RetrievalResult.Transparent))
    {
      var derivedDataset = ((RetrievalResult.Dataset)retrievalResult);
      string[] warnings = derivedDataset.warnings;
      Field[] fields = derivedDataset.data;
      // Warnings are copied into a new array, the structured warning list stays empty, and the
      // last argument is null.
      var functionResult = new ActionResult(act.NewFields(fields), warnings.ToArray(), new Warning[0], null);
      return new Ply<ActionResult>(functionResult);
    }

    var derivedDataset1 = ((RetrievalResult.Transparent)retrievalResult);
    {
      string[] warnings1 = derivedDataset1.warnings;
      string[] warnings = warnings1.ToArray();
      // A transparent retrieval passes the first input's fields through unchanged.
      var functionResult = new ActionResult(((act).FirstInput).Dataset.Fields, warnings, new Warning[0], null);
      return new Ply<ActionResult>(functionResult);
    }
  }

  /// <summary>
  /// Tells F# callers that the three parameters are three curried groups of one argument each.
  /// </summary>
  [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
  internal static Task<ActionResult> RunAsync(EvaluationContext ctx, FSharpFunc<bool, FSharpFunc<string, Unit>> output, RetrieveCatalogItemAction act)

  {
    return runAsTask<ActionResult>(new RunAsyncClosure(ctx, output, act));
  }

  [Serializable]
  internal sealed partial class RetrieveContinuation : FSharpFunc<Microsoft.FSharp.Core.Unit, Ply<ActionResult>>
  {
    public RetrieveCatalogItemAction ItemAction;
    /// <summary>
    /// The awaiter is hidden from debugger views.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public TaskAwaiter<RetrievalResult> ResultAwaiter;

    [DebuggerNonUserCode]
    internal RetrieveContinuation(RetrieveCatalogItemAction act, TaskAwaiter<RetrievalResult> awaiter)
    {
      this.ItemAction = act;
      this.ResultAwaiter = awaiter;
    }
  }
}
