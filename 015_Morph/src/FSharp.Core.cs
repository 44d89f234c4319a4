/*
 * Turns a retrieval outcome for an issue-command action into an ActionResult, and supplies F#
 * function objects used around that flow. SignatureProjection reads a desktop rule's signature by
 * treating the rule as a license restriction. RunAsync packs the evaluation context and command
 * into an IssueCommandThunk and passes it to Ply's runAsTask, which yields a Task.
 * RunWithRetrieval either keeps the first input's fields or formats new fields from the retrieved
 * data. The continuation and thunk classes carry the command, context and awaiter between steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts.Catalog;
using Ply;

#nullable disable
#pragma warning disable 109

[CompilationMapping(SourceConstructFlags.Module)]
internal static partial class SignatureProjections
{
  [Serializable]
  internal sealed class SignatureProjection : FSharpFunc<Signing.DesktopRule, string>
  {
    /// <summary>
    /// One shared instance holds no state, so no new function object has to be allocated for each
    /// use.
    /// </summary>
    internal static readonly SignatureProjection Instance = new SignatureProjection();

    [DebuggerNonUserCode]
    internal SignatureProjection()
    {
    }

    /// <summary>
    /// The cast throws InvalidCastException if the rule is not a LicenseRestriction.
    /// </summary>
    public override string Invoke([In] Signing.DesktopRule obj) => ((Signing.LicenseRestriction) obj).Signature;
  }
}

[CompilationMapping(SourceConstructFlags.Module)]
internal static partial class IssueCommandRunner
{
  internal static Ply<ActionResult> RunWithRetrieval(
    [In] IssueCommandAction parameters,
    [In] RetrievalResult result)
  {
    ActionResult actionResult;
    // A transparent retrieval brings no new data, so the first input's fields pass through
    // unchanged and only its warnings are kept.
    if (result is RetrievalResult.Transparent transparent)
    {
      actionResult = new ActionResult(parameters.FirstInput.Dataset.Fields, Microsoft.FSharp.Collections.SeqModule.ToArray<string>(transparent.warnings), Array.Empty<Warning>(), null);
    }
    else
    {
      // Every result that is not Transparent is treated as Dataset, and any other case fails at
      // this cast.
      RetrievalResult.Dataset retrieved = (RetrievalResult.Dataset) result;
      string[] array = Microsoft.FSharp.Collections.SeqModule.ToArray<string>(retrieved.warnings);
      actionResult = new ActionResult(parameters.NewFieldsWithFormat(retrieved.data), array, Array.Empty<Warning>(), null);
    }
    // The result is already known here, so it is wrapped as a completed Ply value.
    return Ply.TplPrimitives.ret<ActionResult>(actionResult);
  }

  [CompilationArgumentCounts(new int[] {1, 1})]
  internal static Task<ActionResult> RunAsync([In] EvaluationContext ctx, [In] IssueCommandAction command) => Ply.TplPrimitives.runAsTask<ActionResult>(new IssueCommandThunk(ctx, command));

  [Serializable]
  internal sealed partial class IssueCommandContinuation : FSharpFunc<Unit, Ply<ActionResult>>
  {
    public IssueCommandAction IssueCommand;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public TaskAwaiter<RetrievalResult> RetrievalAwaiter;

    [DebuggerNonUserCode]
    internal IssueCommandContinuation(IssueCommandAction parameters, TaskAwaiter<RetrievalResult> awaiter)
    {
      this.IssueCommand = parameters;
      this.RetrievalAwaiter = awaiter;
    }
  }

  [Serializable]
  internal sealed partial class IssueCommandThunk : FSharpFunc<Unit, Ply<ActionResult>>
  {
    public EvaluationContext Context;
    public IssueCommandAction Command;

    [DebuggerNonUserCode]
    internal IssueCommandThunk(EvaluationContext ctx, IssueCommandAction command)
    {
      this.Context = ctx;
      this.Command = command;
    }
  }
}
