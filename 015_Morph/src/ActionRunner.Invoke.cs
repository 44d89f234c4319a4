// The Invoke bodies of the ActionRunner closures declared in ActionRunner.cs, each written from its
// fields, the closure that builds it and the function its result feeds.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;

internal static partial class ActionRunner
{
    /// <summary>
    /// Runs the shared steps of one output group, as many at once as the throttler allows, then
    /// the action chains that read their outputs (the action refs among the steps' Children, as
    /// the batch's own chains run before the first group), and goes on when all of them have
    /// finished. The steps those chains lead to stand in later groups. The group's index only
    /// orders the groups.
    /// </summary>
    internal static Ply.Ply<Unit> RunGroup(RunSession2 session, int outputIndex, ExecutionStep[] steps)
    {
        FSharpFunc<Unit, Task>[] starters = new FSharpFunc<Unit, Task>[steps.Length];
        for (int i = 0; i < starters.Length; i++)
        {
            starters[i] = new RunOutputTask(session, steps[i]);
        }
        TaskAwaiter awaiter = RunStepsThenChainsAsync(session, starters, steps).GetAwaiter();
        return Ply.TplPrimitives.Binder<Unit>.Await<TaskAwaiter, Unit>(ref awaiter, new AwaitVoidStep(awaiter));
    }

    private static async Task RunStepsThenChainsAsync(RunSession2 session, FSharpFunc<Unit, Task>[] starters, ExecutionStep[] steps)
    {
        await TaskHelper.WhenAllThrottled(session.StopToken, starters);
        await session.RunAllThrottledAsync(ArrayModule.Collect<ExecutionStep, ActionItem>(StepChildren.Instance, steps));
    }

    internal sealed class StepChildren : FSharpFunc<ExecutionStep, ActionItem[]>
    {
        internal static readonly StepChildren Instance = new StepChildren();

        public override ActionItem[] Invoke(ExecutionStep step)
        {
            return ListModule.ToArray(step.Children);
        }
    }

    internal sealed partial class AwaitUnitContinuation
    {
        public override Ply.Ply<Unit> Invoke(Unit unit)
        {
            UnitAwaiter.GetResult();
            return Ply.TplPrimitives.zero;
        }
    }

    internal sealed partial class ModelValidationContinuation
    {
        public override Ply.Ply<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> Invoke(Unit unit)
        {
            return BuildModelResult(SourceModel, Warnings, ValidationAwaiter.GetResult());
        }
    }

    internal sealed partial class AwaitBoolContinuation
    {
        public override Ply.Ply<bool> Invoke(Unit unit)
        {
            return Ply.TplPrimitives.ret<bool>(Awaiter.GetResult());
        }
    }

    /// <summary>
    /// The finally block of RunGroupsByOutput: the group enumerator is disposed however the groups
    /// end.
    /// </summary>
    internal sealed partial class EnumeratorDisposer
    {
        public override Unit Invoke(Unit unit)
        {
            Enumerator.Dispose();
            return null;
        }
    }

    internal sealed partial class AwaitDataStep
    {
        public override Ply.Ply<Unit> Invoke(Unit unit)
        {
            return ContinueWhenReady(Source, Awaiter.GetResult());
        }
    }

    internal sealed partial class AwaitActionResultContinuation
    {
        public override Ply.Ply<ActionResult> Invoke(Unit unit)
        {
            return RunActionWithContext(Action, Context, Awaiter.GetResult());
        }
    }

    internal sealed partial class AwaitOutputValidity
    {
        public override Ply.Ply<Unit> Invoke(Unit unit)
        {
            return ContinueWhenValid(Output, Awaiter.GetResult());
        }
    }

    internal sealed partial class AwaitVoidContinuation
    {
        public override Ply.Ply<Unit> Invoke(Unit unit)
        {
            Awaiter.GetResult();
            return Ply.TplPrimitives.zero;
        }
    }

    internal sealed partial class AwaitVoidStep
    {
        public override Ply.Ply<Unit> Invoke(Unit unit)
        {
            Awaiter.GetResult();
            return Ply.TplPrimitives.zero;
        }
    }

    internal sealed partial class AwaitOptionalErrorsStep
    {
        public override Ply.Ply<Unit> Invoke(Unit unit)
        {
            return ApplyRunErrors(RunContext, Action, Awaiter.GetResult());
        }
    }

    /// <summary>
    /// Runs the action itself (ExecuteActionAsync) and hands its result to FinishActionRun.
    /// </summary>
    internal sealed partial class TimedRunStep
    {
        public override Ply.Ply<Error[]> Invoke(Unit unit)
        {
            TaskAwaiter<ActionResult> awaiter = RunContext.ExecuteActionAsync(Action).GetAwaiter();
            return Ply.TplPrimitives.Binder<Error[]>.Await<TaskAwaiter<ActionResult>, ActionResult>(ref awaiter, new TimedActionResultStep(RunContext, Action, Timer, awaiter));
        }
    }

    internal sealed partial class TimedActionResultStep
    {
        public override Ply.Ply<Error[]> Invoke(Unit unit)
        {
            return FinishActionRun(RunContext, Action, Timer, Awaiter.GetResult());
        }
    }

    /// <summary>
    /// A batch first runs its action chains (at most as many at once as the throttler allows),
    /// then the shared steps grouped by output.
    /// </summary>
    internal sealed partial class CheckGroupsStep
    {
        public override Ply.Ply<bool> Invoke(Unit unit)
        {
            TaskAwaiter awaiter = RunContext.RunAllThrottledAsync(Groups).GetAwaiter();
            return Ply.TplPrimitives.Binder<bool>.Await<TaskAwaiter, Unit>(ref awaiter, new AwaitGroupsStep(RunContext, Groups, awaiter));
        }
    }

    internal sealed partial class AwaitGroupsStep
    {
        public override Ply.Ply<bool> Invoke(Unit unit)
        {
            Awaiter.GetResult();
            return RunGroupsByOutput(RunContext, Groups, null);
        }
    }

    /// <summary>
    /// Runs the action chain of one reference from its start (no previous action); a chain that
    /// does not finish valid invalidates the reference.
    /// </summary>
    internal sealed partial class DataCheckStep
    {
        public override Ply.Ply<Unit> Invoke(Unit unit)
        {
            TaskAwaiter<bool> awaiter = RunContext.RunActionsAsync(null, Source.Actions).GetAwaiter();
            return Ply.TplPrimitives.Binder<Unit>.Await<TaskAwaiter<bool>, bool>(ref awaiter, new AwaitDataStep(Source, awaiter));
        }
    }

    /// <summary>
    /// Runs the head of the chain; an empty chain has nothing left to fail and counts as run.
    /// </summary>
    internal sealed partial class ActionSelectionStep
    {
        public override Ply.Ply<bool> Invoke(Unit unit)
        {
            if (Actions.TailOrNull == null)
            {
                return Ply.TplPrimitives.ret<bool>(true);
            }
            ActionBase action = Actions.HeadOrDefault;
            FSharpList<ActionBase> remaining = Actions.TailOrNull;
            TaskAwaiter<Unit> awaiter = RunContext.ExecuteStepAsync(action).GetAwaiter();
            return Ply.TplPrimitives.Binder<bool>.Await<TaskAwaiter<Unit>, Unit>(ref awaiter, new ActionLoopStep(RunContext, PreviousAction, remaining, action, awaiter));
        }
    }

    internal sealed partial class ActionLoopStep
    {
        public override Ply.Ply<bool> Invoke(Unit unit)
        {
            Awaiter.GetResult();
            return CheckOutputInvalidation(RunContext, PreviousAction, Actions, Action, null);
        }
    }

    /// <summary>
    /// Goes on with the rest of the chain, the action just run being the previous one.
    /// </summary>
    internal sealed partial class ActionChainStep
    {
        public override Ply.Ply<bool> Invoke(Unit unit)
        {
            TaskAwaiter<bool> awaiter = RunContext.RunActionsAsync(FSharpOption<ActionBase>.Some(Action), Actions).GetAwaiter();
            return Ply.TplPrimitives.Binder<bool>.Await<TaskAwaiter<bool>, bool>(ref awaiter, new AwaitBoolContinuation(awaiter));
        }
    }

    /// <summary>
    /// Runs the check of one shared step and then records whether it left a valid output.
    /// </summary>
    internal sealed partial class OutputWriteStep
    {
        public override Ply.Ply<Unit> Invoke(Unit unit)
        {
            TaskAwaiter<bool> awaiter = Ply.TplPrimitives.runAsTask<bool>(new OutputCheckStep(RunContext, Output)).GetAwaiter();
            return Ply.TplPrimitives.Binder<Unit>.Await<TaskAwaiter<bool>, bool>(ref awaiter, new AwaitOutputValidity(Output, awaiter));
        }
    }

    /// <summary>
    /// A failed action run becomes the action's errors. A cancellation (of either kind) marks the
    /// session as cancelled and is recorded as a CanceledError, which the session later strips
    /// from the run errors (RunSessionSteps.ErrorFilter); any other exception becomes an error at
    /// the action's location.
    /// </summary>
    internal sealed partial class ActionFailureHandler
    {
        public override Ply.Ply<Error[]> Invoke(Exception exception)
        {
            Exception error = new CancellationExceptionFilter(RunContext).Invoke(exception);
            if (error is OperationCanceledException || error is ForcedCancellationException)
            {
                return Ply.TplPrimitives.ret<Error[]>(new Error[] { new CanceledError(Location.Of(Action)) });
            }
            return Ply.TplPrimitives.ret<Error[]>(new Error[] { new Error(error, Location.Of(Action)) });
        }
    }
}
