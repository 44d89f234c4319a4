/*
 * Builds engine action results for email commands. BuildProtoColumnResult turns a list of email
 * strings into a single-column result. The two async entry points hand a closure holding the
 * evaluation context and command to Ply's runAsTask, which runs it and exposes the outcome as a
 * Task. The continuation classes each keep one TaskAwaiter, for an ActionResult or for a string
 * list, between asynchronous steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

[CompilationMapping(SourceConstructFlags.Module)]
internal static partial class EmailActions
{
    internal static Ply.Ply<Morph.Engine.Types.ActionResult> BuildProtoColumnResult(IList<string> emails)
    {
      // The column's name comes from a lookup table entry rather than a literal.
      var column = new Morph.FSContracts.ProtoColumn(StringLookup.LookupString(-1667697376));
      // Appends each email in list order through ColumnAppender; an empty list leaves the column
      // empty.
      Microsoft.FSharp.Collections.SeqModule.Iterate(new ColumnAppender(column), emails);
      // The result holds only this one column field, with empty string and warning arrays and null
      // as its last argument, wrapped as an already-completed Ply.
      return new Ply.Ply<Morph.Engine.Types.ActionResult>(new Morph.Engine.Types.ActionResult(new[] { column.ToField() }, Array.Empty<string>(), Array.Empty<Morph.CSContracts.Errors.Warning>(), null));
    }

    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static Task<Morph.Engine.Types.ActionResult> RunEmailActionAsync(Morph.Engine.EvaluationContext ctx, Morph.CSContracts.Actions.EmailCommandAction cmd)
    {
      // Runs EmailActionStep, which carries the context and command, as a Task.
      return Ply.TplPrimitives.runAsTask<Morph.Engine.Types.ActionResult>(new EmailActionStep(ctx, cmd));
    }

    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static Task<Morph.Engine.Types.ActionResult> ExecuteEmailActionAsync(Morph.Engine.EvaluationContext ctx, Morph.CSContracts.Actions.EmailCommandAction cmd)
    {
      // Same pattern as RunEmailActionAsync, but with EmailActionAsyncStep as the body.
      return Ply.TplPrimitives.runAsTask<Morph.Engine.Types.ActionResult>(new EmailActionAsyncStep(ctx, cmd));
    }

    [Serializable]
    internal sealed partial class ActionResultContinuation
        : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public TaskAwaiter<Morph.Engine.Types.ActionResult> ResultAwaiter;

      [DebuggerNonUserCode]
      internal ActionResultContinuation(TaskAwaiter<Morph.Engine.Types.ActionResult> resultAwaiter)
      {
        ResultAwaiter = resultAwaiter;
      }
    }

    [Serializable]
    internal sealed partial class StringListContinuation
        : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public TaskAwaiter<IList<string>> ListAwaiter;

      [DebuggerNonUserCode]
      internal StringListContinuation(TaskAwaiter<IList<string>> listAwaiter)
      {
        ListAwaiter = listAwaiter;
      }
    }

    [Serializable]
    internal sealed partial class EmailActionStep
        : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>>
    {
      public Morph.Engine.EvaluationContext Context;
      public Morph.CSContracts.Actions.EmailCommandAction Action;

      [DebuggerNonUserCode]
      internal EmailActionStep(Morph.Engine.EvaluationContext ctx, Morph.CSContracts.Actions.EmailCommandAction cmd)
      {
        Context = ctx;
        Action = cmd;
      }
    }

    /// <summary>
    /// Adapts a ProtoColumn into an F# function so SeqModule.Iterate can append each string to it.
    /// </summary>
    [Serializable]
    internal sealed class ColumnAppender
        : FSharpFunc<string, Unit>
    {
      public Morph.FSContracts.ProtoColumn Column;

      [DebuggerNonUserCode]
      internal ColumnAppender(Morph.FSContracts.ProtoColumn column)
      {
        Column = column;
      }

      /// <summary>
      /// Adds the value through the column viewed as a ColumnAssembler.
      /// </summary>
      public override Unit Invoke(string value)
      {
        ((Morph.DataServices.Aux.Containers.ColumnAssembler)Column).Add(value);
        // Null is how F# represents the unit value for functions returning Unit.
        return null;
      }
    }

    [Serializable]
    internal sealed partial class EmailActionAsyncStep
        : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>>
    {
      public Morph.Engine.EvaluationContext Context;
      public Morph.CSContracts.Actions.EmailCommandAction Action;

      [DebuggerNonUserCode]
      internal EmailActionAsyncStep(Morph.Engine.EvaluationContext ctx, Morph.CSContracts.Actions.EmailCommandAction cmd)
      {
        Context = ctx;
        Action = cmd;
      }
    }
}
