// The Invoke bodies of the ActionRunner closures declared in ActionRunner.cs that run one action,
// one shared step or one called module, each written from its fields, the RunSession2 member that
// builds it and the function its result feeds (ApplyRunErrors, ContinueWhenValid, BuildModelResult).
using System;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.Engine;
using Morph.FSContracts;

internal static partial class ActionRunner
{
    /// <summary>
    /// Runs one action of a chain (ExecuteStepAsync): its errors are worked out and then recorded
    /// on the action.
    /// </summary>
    internal sealed partial class ActionRunStep
    {
        public override Ply.Ply<Unit> Invoke(Unit unit)
        {
            TaskAwaiter<FSharpOption<Error[]>> awaiter = Ply.TplPrimitives.runAsTask<FSharpOption<Error[]>>(new ActionErrorsStep(RunContext, Action)).GetAwaiter();
            return Ply.TplPrimitives.Binder<Unit>.Await<TaskAwaiter<FSharpOption<Error[]>>, FSharpOption<Error[]>>(ref awaiter, new AwaitOptionalErrorsStep(RunContext, Action, awaiter));
        }
    }

    /// <summary>
    /// The errors of one action. An action whose output is still valid is not run again (None:
    /// its RunErrors stay). An action whose input failed, or whose input dataset is missing, gets
    /// that one error and is not run; otherwise the action is run.
    /// </summary>
    internal sealed partial class ActionErrorsStep
    {
        public override Ply.Ply<FSharpOption<Error[]>> Invoke(Unit unit)
        {
            if (Action.IsOutputValid)
            {
                return Ply.TplPrimitives.ret<FSharpOption<Error[]>>(null);
            }
            FSharpOption<Error> inputError = null;
            if (Action.InputCount == 0)
            {
                if (!Action.IsFirstInTable)
                {
                    inputError = RunContext.CheckInputErrors(ActionNavigator.GetPreviousAction(Action));
                }
            }
            else
            {
                foreach (ModelMetaDataset input in Action.Input)
                {
                    inputError = RunContext.CheckMetaDataset(Action, input);
                    if (inputError != null)
                    {
                        break;
                    }
                }
            }
            if (inputError != null)
            {
                return Ply.TplPrimitives.ret<FSharpOption<Error[]>>(FSharpOption<Error[]>.Some(new Error[] { inputError.Value }));
            }
            return Ply.TplPrimitives.combine<FSharpOption<Error[]>>(Ply.TplPrimitives.zero, new ActionStepHolder(RunContext, Action));
        }
    }

    /// <summary>
    /// Runs the action (CollectErrorsAsync) and keeps all of its errors.
    /// </summary>
    internal sealed partial class ActionStepHolder
    {
        public override Ply.Ply<FSharpOption<Error[]>> Invoke(Unit unit)
        {
            TaskAwaiter<Error[]> awaiter = RunContext.CollectErrorsAsync(Action).GetAwaiter();
            return Ply.TplPrimitives.Binder<FSharpOption<Error[]>>.Await<TaskAwaiter<Error[]>, Error[]>(ref awaiter, new AwaitOptionalErrors(awaiter));
        }
    }

    internal sealed partial class AwaitOptionalErrors
    {
        public override Ply.Ply<FSharpOption<Error[]>> Invoke(Unit unit)
        {
            return Ply.TplPrimitives.ret<FSharpOption<Error[]>>(FSharpOption<Error[]>.Some(Awaiter.GetResult()));
        }
    }

    /// <summary>
    /// The other continuation of an action's errors: only the licence-restriction errors are kept
    /// (FilterLicenseErrors, which nothing else calls).
    /// </summary>
    internal sealed partial class AwaitErrorsResult
    {
        public override Ply.Ply<FSharpOption<Error[]>> Invoke(Unit unit)
        {
            return FilterLicenseErrors(Awaiter.GetResult());
        }
    }

    /// <summary>
    /// Runs a single action (RunActionAsync); the result is the session's cancelled flag, as the
    /// batch run gives it (CancelledFlagReader).
    /// </summary>
    internal sealed partial class ActionCheckStep
    {
        public override Ply.Ply<bool> Invoke(Unit unit)
        {
            TaskAwaiter<Error[]> awaiter = RunContext.CollectErrorsAsync(Action).GetAwaiter();
            return Ply.TplPrimitives.Binder<bool>.Await<TaskAwaiter<Error[]>, Error[]>(ref awaiter, new AwaitErrorsContinuation(RunContext, awaiter));
        }
    }

    internal sealed partial class AwaitErrorsContinuation
    {
        public override Ply.Ply<bool> Invoke(Unit unit)
        {
            Awaiter.GetResult();
            return Ply.TplPrimitives.combine<bool>(Ply.TplPrimitives.zero, new CancelledFlagReader(RunContext));
        }
    }

    /// <summary>
    /// Runs the action of a shared step and then tells whether it left a valid output.
    /// </summary>
    internal sealed partial class OutputCheckStep
    {
        public override Ply.Ply<bool> Invoke(Unit unit)
        {
            TaskAwaiter<Unit> awaiter = RunContext.ExecuteStepAsync(Output.Action).GetAwaiter();
            return Ply.TplPrimitives.Binder<bool>.Await<TaskAwaiter<Unit>, Unit>(ref awaiter, new AwaitOutputContinuation(RunContext, Output, awaiter));
        }
    }

    internal sealed partial class AwaitOutputContinuation
    {
        public override Ply.Ply<bool> Invoke(Unit unit)
        {
            Awaiter.GetResult();
            return Ply.TplPrimitives.combine<bool>(Ply.TplPrimitives.zero, new OutputValidityCheck(Output));
        }
    }

    /// <summary>
    /// Finishing an action (FinishActionAsync) tells the completion listener, with the run-wide
    /// warning count, as SetOutputDataset does.
    /// </summary>
    internal sealed partial class ActionNotifyStep
    {
        public override Ply.Ply<Unit> Invoke(Unit unit)
        {
            FSharpOption<IProgress<RunActionCompletedEventArgs>> progress = RunContext.CompletedProgress;
            if (progress != null)
            {
                progress.Value.Report(new RunActionCompletedEventArgs(Action, RunContext.WarningCounter.contents));
            }
            return Ply.TplPrimitives.zero;
        }
    }

    /// <summary>
    /// Runs a called or looped module with the caller chain given: its parameters are evaluated
    /// first, as a run session's are (the values the call bound win; their errors are the call's
    /// errors, their warnings go ahead of the model's), then a session of its own for the model
    /// (sharing this one's configuration, listeners and stop token) runs the whole model, and the
    /// outcome is packed by BuildModelResult.
    /// </summary>
    internal sealed partial class LocationCheckStep
    {
        public override Ply.Ply<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> Invoke(Unit unit)
        {
            Model.CallerLocationsValue = Locations;
            var (parameterErrors, parameterWarnings) = Morph.Engine.Parameters.Evaluate(Model);
            if (parameterErrors.Length > 0)
            {
                return Ply.TplPrimitives.ret(Tuple.Create(false, parameterErrors, parameterWarnings, (FSharpOption<Table>)null));
            }
            RunSession2 child = RunContext.ForModel(Model);
            TaskAwaiter<bool> awaiter = child.RunModelWithToken(RunContext.StopToken).GetAwaiter();
            return Ply.TplPrimitives.Binder<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>.Await<TaskAwaiter<bool>, bool>(ref awaiter, new ModelValidationContinuation(Model, parameterWarnings, awaiter));
        }
    }
}
