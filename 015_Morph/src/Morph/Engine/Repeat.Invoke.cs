// The Invoke bodies of the Repeat closures, which stood nowhere, written from the functions that
// create them and the members beside them in Repeat.cs, after the IterateColumn bodies: Run awaits
// runPure and throws its error with its message (errorMessage); one run hands the called model the
// input of this iteration, its outputs invalidated first (IterateColumn.InvalidateNonSandboxOutput:
// the input changes between runs), runs it and classifies the outcome (runIteration); one loop step
// runs runIterationStep and keeps the state it gives (updateState); the two IsEmpty modes finish on
// a non-empty result (with no fields of their own, or returning that result) and otherwise pause for
// the delay, if one is set, before the next run.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;

namespace Morph.Engine
{
    public static partial class Repeat
    {
        internal sealed partial class RunBody
        {
            public override Ply<ActionResult> Invoke(Unit unit)
            {
                TaskAwaiter<FSharpResult<ActionResult, RepeatError>> awaiter = runPure(runFn, context, action).GetAwaiter();
                TaskAwaiter<FSharpResult<ActionResult, RepeatError>> held = awaiter;
                return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<FSharpResult<ActionResult, RepeatError>>, FSharpResult<ActionResult, RepeatError>>(ref awaiter, FSharpFunc<Unit, Ply<ActionResult>>.FromConverter(u =>
                {
                    FSharpResult<ActionResult, RepeatError> result = held.GetResult();
                    if (result.IsError)
                    {
                        throw new Exception(errorMessage(result.ErrorValue));
                    }
                    return new Ply<ActionResult>(result.ResultValue);
                }));
            }
        }

        internal sealed partial class RunModelBody
        {
            public override Ply<FSharpResult<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError>> Invoke(Unit unit)
            {
                context.CancellationToken.ThrowIfCancellationRequested();
                ArrayModule.Iterate<Morph.CSContracts.Actions.ActionBase>(IterateColumn.InvalidateNonSandboxOutput.Instance, calledModel.Actions);
                calledModel.InputDataset = inputDataset;
                TaskAwaiter<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> awaiter = run.Invoke(calledModel).GetAwaiter();
                TaskAwaiter<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> held = awaiter;
                return TplPrimitives.Binder<FSharpResult<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError>>.Await<TaskAwaiter<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>, Tuple<bool, Error[], Warning[], FSharpOption<Table>>>(ref awaiter, FSharpFunc<Unit, Ply<FSharpResult<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError>>>.FromConverter(u =>
                {
                    Tuple<bool, Error[], Warning[], FSharpOption<Table>> outcome = held.GetResult();
                    return runIteration(calledModel, parametersWithValues, outcome.Item1, outcome.Item2, outcome.Item3, outcome.Item4);
                }));
            }
        }

        internal sealed partial class IterationBody
        {
            public override Ply<Unit> Invoke(Unit unit)
            {
                RepeatRunningState runningState = ((RepeatState.Running)state.contents).item;
                TaskAwaiter<FSharpResult<RepeatState, RepeatError>> awaiter = runIterationStep(runningState, config, calledModel, parametersWithValues, allWarnings).GetAwaiter();
                TaskAwaiter<FSharpResult<RepeatState, RepeatError>> held = awaiter;
                return TplPrimitives.Binder<Unit>.Await<TaskAwaiter<FSharpResult<RepeatState, RepeatError>>, FSharpResult<RepeatState, RepeatError>>(ref awaiter, FSharpFunc<Unit, Ply<Unit>>.FromConverter(u => updateState(state, held.GetResult())));
            }
        }

        internal sealed partial class DelayBody<T>
        {
            public override Ply<RepeatState> Invoke(Unit unit)
            {
                if (resultDataset != null)
                {
                    // A non-empty result ends the repeat; runPure then gives the input's fields.
                    return new Ply<RepeatState>(RepeatState.NewFinished(null));
                }
                return Pause(delay, runningState, token);
            }
        }

        internal sealed partial class DelayReturnBody
        {
            public override Ply<RepeatState> Invoke(Unit unit)
            {
                if (resultDataset != null)
                {
                    // A non-empty result ends the repeat and is returned.
                    return new Ply<RepeatState>(RepeatState.NewFinished(FSharpOption<Field[]>.Some(resultDataset.Value.Fields)));
                }
                return Pause(delay, runningState, token);
            }
        }

        /// <summary>
        /// An empty result: wait for the delay, if one is set, and run again.
        /// </summary>
        private static Ply<RepeatState> Pause(FSharpOption<TimeSpan> delay, RepeatRunningState runningState, System.Threading.CancellationToken token)
        {
            if (delay == null)
            {
                return new Ply<RepeatState>(RepeatState.NewRunning(runningState));
            }
            TaskAwaiter awaiter = Task.Delay(delay.Value, token).GetAwaiter();
            return TplPrimitives.Binder<RepeatState>.Await<TaskAwaiter, Unit>(ref awaiter, FSharpFunc<Unit, Ply<RepeatState>>.FromConverter(u => new Ply<RepeatState>(RepeatState.NewRunning(runningState))));
        }
    }
}
