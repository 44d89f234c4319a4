// The Invoke bodies of the IterateColumn closures, which stood nowhere, written from the functions
// that create them and the members beside them in IterateColumn.cs, after the built call runner
// (CallActionHelpers.Invoke.cs): Run awaits runPure and throws its error (failWithError); one
// iteration hands the iterated column to the called model under the action's column name (the name
// the result is looked up by in iterationResultOfRun), its actions' outputs invalidated first
// (InvalidateNonSandboxOutput), runs it and classifies the outcome (iterationResultOfRun); one field
// runs its iteration (runIteration) and folds the outcome into its result field (toResultFieldPly).
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.FSContracts;
using Ply;

namespace Morph.Engine
{
  public static partial class IterateColumn
  {
    internal sealed partial class RunBody
    {
      public override Ply<Types.ActionResult> Invoke(Microsoft.FSharp.Core.Unit unit)
      {
        TaskAwaiter<FSharpResult<Types.ActionResult, IterateColumnError>> awaiter = runPure(runFn, context, action).GetAwaiter();
        return TplPrimitives.Binder<Types.ActionResult>.Await<TaskAwaiter<FSharpResult<Types.ActionResult, IterateColumnError>>, FSharpResult<Types.ActionResult, IterateColumnError>>(ref awaiter, new RunAwaitContinuation(awaiter));
      }
    }

    internal sealed partial class RunAwaitContinuation
    {
      public override Ply<Types.ActionResult> Invoke(Microsoft.FSharp.Core.Unit unit)
      {
        FSharpResult<Types.ActionResult, IterateColumnError> result = awt.GetResult();
        if (result.IsError)
        {
          return failWithError<Ply<Types.ActionResult>>(result.ErrorValue);
        }
        return new Ply<Types.ActionResult>(result.ResultValue);
      }
    }

    internal sealed partial class RunIterationBody
    {
      public override Ply<FSharpResult<Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]>, IterateColumnError>> Invoke(Microsoft.FSharp.Core.Unit unit)
      {
        context.CancellationToken.ThrowIfCancellationRequested();
        // The same called model runs once per column: what it computed for the previous column is
        // dropped, and it reads this column under the action's column name.
        ArrayModule.Iterate<Morph.CSContracts.Actions.ActionBase>(InvalidateNonSandboxOutput.Instance, calledModel.Actions);
        calledModel.InputDataset = FSharpOption<Dataset>.Some(new Dataset(new[] { new Morph.FSContracts.Field(columnName, field.Column, field.MetaColumn) }));
        TaskAwaiter<Tuple<bool, Morph.CSContracts.Errors.Error[], Morph.CSContracts.Errors.Warning[], FSharpOption<Table>>> awaiter = run.Invoke(calledModel).GetAwaiter();
        return TplPrimitives.Binder<FSharpResult<Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]>, IterateColumnError>>.Await<TaskAwaiter<Tuple<bool, Morph.CSContracts.Errors.Error[], Morph.CSContracts.Errors.Warning[], FSharpOption<Table>>>, Tuple<bool, Morph.CSContracts.Errors.Error[], Morph.CSContracts.Errors.Warning[], FSharpOption<Table>>>(ref awaiter, new RunIterationAwaitContinuation(columnName, calledModel, parametersWithValues, field, awaiter));
      }
    }

    internal sealed partial class RunIterationAwaitContinuation
    {
      public override Ply<FSharpResult<Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]>, IterateColumnError>> Invoke(Microsoft.FSharp.Core.Unit unit)
      {
        Tuple<bool, Morph.CSContracts.Errors.Error[], Morph.CSContracts.Errors.Warning[], FSharpOption<Table>> outcome = awt.GetResult();
        return iterationResultOfRun(columnName, calledModel, parametersWithValues, field, outcome.Item1, outcome.Item2, outcome.Item3, outcome.Item4);
      }
    }

    internal sealed partial class IterateFieldBody
    {
      public override Ply<FSharpResult<FSharpOption<ResultField>, IterateColumnError>> Invoke(Microsoft.FSharp.Core.Unit unit)
      {
        TaskAwaiter<FSharpResult<Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]>, IterateColumnError>> awaiter = runIteration(config._runModelFunction, config._columnName, calledModel, config._context, _arg1, f).GetAwaiter();
        return TplPrimitives.Binder<FSharpResult<FSharpOption<ResultField>, IterateColumnError>>.Await<TaskAwaiter<FSharpResult<Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]>, IterateColumnError>>, FSharpResult<Tuple<IterationResult, Morph.CSContracts.Errors.Warning[]>, IterateColumnError>>(ref awaiter, new IterateFieldAwaitContinuation(warnings, calledModel, isAppend, awaiter));
      }
    }

    internal sealed partial class IterateFieldAwaitContinuation
    {
      public override Ply<FSharpResult<FSharpOption<ResultField>, IterateColumnError>> Invoke(Microsoft.FSharp.Core.Unit unit)
      {
        return toResultFieldPly(warnings, calledModel, isAppend, awt.GetResult());
      }
    }
  }
}
