/*
 * Runs a repeat action by checking its settings into an IterationContext, loading the callable's
 * model and inflating its call parameters against the input dataset. It then calls the runner in a
 * loop until a pass ends with a FailStep or a DoneStep. Each pass runs ExecuteIterationAsync, then
 * RunCallAsync, then DispatchStepAsync, then DecrementIterationLimit. Its outcome goes into a
 * shared FSharpRef<RepeatStep> that the while loop tests, and call warnings gather in one shared
 * list. The RepeatMode chosen by ParseRepeatMode decides what happens to each call's output
 * dataset: it is appended, replaced by the latest, or only used to decide whether to go on.
 * Failures travel as RepeatError values inside FSharpResult, and ToActionPly hands ErrorMessage
 * the job of turning an error into a message or an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.DataServices;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Result = Morph.FSContracts.Result;
using CallRunner = Microsoft.FSharp.Core.FSharpFunc<Morph.Engine.Model, System.Threading.Tasks.Task<System.Tuple<bool, Morph.CSContracts.Errors.Error[], Morph.CSContracts.Errors.Warning[], Microsoft.FSharp.Core.FSharpOption<Morph.CSContracts.Table>>>>;

internal static partial class RepeatExecution
{
    /// <summary>
    /// A closed set of modes. Because the constructor is private, only the three singletons and the
    /// two nested subclasses can exist, so the code tests the singletons by reference and the
    /// subclasses by type.
    /// </summary>
    internal class RepeatMode
    {
        internal static readonly RepeatMode Infinite = new RepeatMode();
        internal static readonly RepeatMode Single = new RepeatMode();
        internal static readonly RepeatMode Empty = new RepeatMode();

        private RepeatMode()
        {
        }

        internal sealed class DelayedRepeat : RepeatMode
        {
            /// <summary>
            /// None when the action's UseDelay is off. Otherwise it holds a whole number of seconds
            /// from 1 to 99999, as checked in ParseRepeatMode.
            /// </summary>
            internal readonly FSharpOption<TimeSpan> Delay;

            internal DelayedRepeat(FSharpOption<TimeSpan> delay)
            {
                Delay = delay;
            }
        }

        internal sealed class TimeoutRepeat : RepeatMode
        {
            /// <summary>
            /// This is built from the same delay value as DelayedRepeat.Delay; only the
            /// WhileRepeatMode setting decides which subclass holds it.
            /// </summary>
            internal readonly FSharpOption<TimeSpan> Timeout;

            internal TimeoutRepeat(FSharpOption<TimeSpan> timeout)
            {
                Timeout = timeout;
            }
        }
    }

    /// <summary>
    /// A closed set of errors, like RepeatMode. The singletons are compared by reference in
    /// ErrorMessage, and Generic is the one case that reaches its final fallback.
    /// </summary>
    internal class RepeatError
    {
        internal static readonly RepeatError Generic = new RepeatError();
        internal static readonly RepeatError Cancelled = new RepeatError();
        internal static readonly RepeatError Unhandled = new RepeatError();

        private RepeatError()
        {
        }

        internal sealed class ExternalError : RepeatError
        {
            /// <summary>
            /// The fault returned by ParameterInflation.Inflate in ExecuteRepeatAsync.
            /// </summary>
            internal readonly ParameterInflation.EvaluationFault Cause;

            internal ExternalError(ParameterInflation.EvaluationFault cause)
            {
                Cause = cause;
            }
        }

        internal sealed class CallError : RepeatError
        {
            internal readonly Morph.CSContracts.Locations.ModuleLocation Location;
            internal readonly Error[] Errors;
            /// <summary>
            /// Inputs are the inflated arguments passed to the call, and Outputs come from the
            /// model's DatasetOutputParameters for those same arguments.
            /// </summary>
            internal readonly ParameterBase[] Inputs;
            internal readonly ParameterBase[] Outputs;

            internal CallError(Morph.CSContracts.Locations.ModuleLocation location, Error[] errors, ParameterBase[] inputs, ParameterBase[] outputs)
            {
                Location = location;
                Errors = errors;
                Inputs = inputs;
                Outputs = outputs;
            }
        }

        internal sealed class NamedError : RepeatError
        {
            /// <summary>
            /// ExecuteIterationAsync puts the callable's module or project name here and its
            /// TypeName in Subject.
            /// </summary>
            internal readonly string Category;
            internal readonly string Subject;

            internal NamedError(string category, string subject)
            {
                Category = category;
                Subject = subject;
            }
        }

        internal sealed class ReasonError : RepeatError
        {
            internal readonly string Reason;

            internal ReasonError(string reason)
            {
                Reason = reason;
            }
        }
    }

    /// <summary>
    /// An immutable bundle built once by BuildIterationContext and shared unchanged by every pass
    /// of the loop.
    /// </summary>
    internal sealed class IterationContext
    {
        internal readonly MetaDataset Input;
        internal readonly EvaluationContext Evaluation;
        internal readonly CallableUnitDefinition Callable;
        internal readonly CallParameterCollection CallArguments;
        internal readonly CallRunner Runner;
        internal readonly RepeatMode Mode;
        /// <summary>
        /// None means no iteration cap. Some n always has n of at least 1, because
        /// BuildIterationContext rejects smaller values.
        /// </summary>
        internal readonly FSharpOption<int> Limit;
        /// <summary>
        /// None when the action uses its default result table; otherwise it holds the action's
        /// ResultTableName.
        /// </summary>
        internal readonly FSharpOption<string> ResultTable;

        internal IterationContext(
            MetaDataset input,
            EvaluationContext evaluation,
            CallableUnitDefinition callable,
            CallParameterCollection callArguments,
            CallRunner runner,
            RepeatMode mode,
            FSharpOption<int> limit,
            FSharpOption<string> resultTable)
        {
            Input = input;
            Evaluation = evaluation;
            Callable = callable;
            CallArguments = callArguments;
            Runner = runner;
            Mode = mode;
            Limit = limit;
            ResultTable = resultTable;
        }
    }

    /// <summary>
    /// Immutable loop state; each step builds a new instance rather than changing this one.
    /// </summary>
    internal sealed class RepeatState
    {
        /// <summary>
        /// Counts down by one for each pass that continues. When it reaches Some 0, the next pass
        /// fails instead of calling the runner.
        /// </summary>
        internal readonly FSharpOption<int> Remaining;
        /// <summary>
        /// Kept newest first, because new datasets are added with Cons.
        /// </summary>
        internal readonly FSharpList<Dataset> Datasets;
        /// <summary>
        /// The dataset handed to the next call. It starts as the action's input dataset and is then
        /// replaced by each call's output.
        /// </summary>
        internal readonly FSharpOption<Dataset> Current;

        internal RepeatState(FSharpOption<int> remaining, FSharpList<Dataset> datasets, FSharpOption<Dataset> current)
        {
            Remaining = remaining;
            Datasets = datasets;
            Current = current;
        }
    }

    /// <summary>
    /// The outcome of one pass. The loop runs again only on ContinueStep, while FailStep and
    /// DoneStep both end it.
    /// </summary>
    internal abstract class RepeatStep
    {
        internal sealed class ContinueStep : RepeatStep
        {
            internal readonly RepeatState State;

            internal ContinueStep(RepeatState state)
            {
                State = state;
            }
        }

        internal sealed class FailStep : RepeatStep
        {
            internal readonly RepeatError Error;

            internal FailStep(RepeatError error)
            {
                Error = error;
            }
        }

        internal sealed class DoneStep : RepeatStep
        {
            /// <summary>
            /// None when the mode produced no fields. ExecuteRepeatAsync then falls back to the
            /// input dataset's fields.
            /// </summary>
            internal readonly FSharpOption<Field[]> Fields;

            internal DoneStep(FSharpOption<Field[]> fields)
            {
                Fields = fields;
            }
        }
    }

    /// <summary>
    /// An F# function value that calls InvalidateOutput on every action that is not a
    /// SandboxAction.
    /// </summary>
    internal sealed class InvalidateNonSandbox : FSharpFunc<ActionBase, Unit>
    {
        internal static readonly InvalidateNonSandbox Instance = new InvalidateNonSandbox();

        public override Unit Invoke(ActionBase action)
        {
            if (!(action is SandboxAction))
                action.InvalidateOutput();

            // F# represents the unit value as null, so returning null completes the function.
            return null;
        }
    }

    private sealed partial class ResolveDatasetThunk : FSharpFunc<Unit, Ply.Ply<FSharpResult<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError>>>
    {
        /// <summary>
        /// These fields capture the arguments of RunCallAsync so that runAsTask can run them as a
        /// single F# function value.
        /// </summary>
        internal readonly CallRunner Runner;
        internal readonly Model Model;
        internal readonly EvaluationContext Context;
        internal readonly ParameterBase[] Arguments;
        internal readonly FSharpOption<Dataset> Dataset;

        internal ResolveDatasetThunk(CallRunner runner, Model model, EvaluationContext context, ParameterBase[] arguments, FSharpOption<Dataset> dataset)
        {
            Runner = runner;
            Model = model;
            Context = context;
            Arguments = arguments;
            Dataset = dataset;
        }
    }

    private sealed partial class DelayedStepThunk<T> : FSharpFunc<Unit, Ply.Ply<RepeatStep>>
    {
        /// <summary>
        /// The delay, the call's output, the state and the token are carried for
        /// DelayThenStepAsync. DelayedDatasetStepThunk below carries the same data, with its output
        /// fixed to a Dataset.
        /// </summary>
        internal readonly FSharpOption<TimeSpan> Delay;
        internal readonly FSharpOption<T> Value;
        internal readonly RepeatState State;
        internal readonly CancellationToken Token;

        internal DelayedStepThunk(FSharpOption<TimeSpan> delay, FSharpOption<T> value, RepeatState state, CancellationToken token)
        {
            Delay = delay;
            Value = value;
            State = state;
            Token = token;
        }
    }

    private sealed partial class DelayedDatasetStepThunk : FSharpFunc<Unit, Ply.Ply<RepeatStep>>
    {
        internal readonly FSharpOption<TimeSpan> Delay;
        internal readonly FSharpOption<Dataset> Dataset;
        internal readonly RepeatState State;
        internal readonly CancellationToken Token;

        internal DelayedDatasetStepThunk(FSharpOption<TimeSpan> delay, FSharpOption<Dataset> dataset, RepeatState state, CancellationToken token)
        {
            Delay = delay;
            Dataset = dataset;
            State = state;
            Token = token;
        }
    }

    private sealed partial class StepLoopBody : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
        /// <summary>
        /// This is the body of the while loop in EvaluateArgumentsAsync. The loop repeats while
        /// State holds a ContinueStep, so the body must eventually store a FailStep or a DoneStep
        /// there for the loop to end.
        /// </summary>
        internal readonly IterationContext Context;
        internal readonly Model Model;
        internal readonly ParameterBase[] Arguments;
        internal readonly List<Warning> Warnings;
        /// <summary>
        /// The ref is shared with the loop condition and with CollectResult; it is the only channel
        /// between passes.
        /// </summary>
        internal readonly FSharpRef<RepeatStep> State;

        internal StepLoopBody(IterationContext context, Model model, ParameterBase[] arguments, List<Warning> warnings, FSharpRef<RepeatStep> state)
        {
            Context = context;
            Model = model;
            Arguments = arguments;
            Warnings = warnings;
            State = state;
        }
    }

    private sealed partial class RepeatActionThunk : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        /// <summary>
        /// The captured arguments of ExecuteRepeatActionAsync, run as a task by runAsTask.
        /// </summary>
        internal readonly CallRunner Runner;
        internal readonly EvaluationContext Context;
        internal readonly RepeatAction Action;

        internal RepeatActionThunk(CallRunner runner, EvaluationContext context, RepeatAction action)
        {
            Runner = runner;
            Context = context;
            Action = action;
        }
    }

    /// <summary>
    /// Builds a one-argument F# printf formatter from the format string looked up by key, so Invoke
    /// with one string gives the formatted text.
    /// </summary>
    private static FSharpFunc<string, string> SingleValueFormat(int key)
    {
        return PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(
            new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(StringLookup.LookupString(key)));
    }

    /// <summary>
    /// Converts an error into a message, but not every case returns one. CallError throws a
    /// CallException, Cancelled throws OperationCanceledException, and ReasonError is formatted by
    /// the failwith-style printf, which raises an exception.
    /// </summary>
    internal static string ErrorMessage(RepeatError error)
    {
        switch (error)
        {
            case RepeatError.ExternalError external:
                switch (external.Cause)
                {
                    case ParameterInflation.EvaluationFault.ValueFault valueFault:
                        return SingleValueFormat(-1667722693).Invoke(valueFault.Value);
                    case ParameterInflation.EvaluationFault.ColumnFault columnFault:
                        return SingleValueFormat(-1667724237).Invoke(columnFault.Column);
                    case ParameterInflation.EvaluationFault.LookupFault lookupFault:
                        return SingleValueFormat(-1667722336).Invoke(lookupFault.Key);
                    case ParameterInflation.EvaluationFault.RuntimeFault runtimeFault:
                        return runtimeFault.Error.Message;
                    default:
                        // Any fault not matched above is cast to NamedFault, so a different fault
                        // type would raise InvalidCastException here.
                        ParameterInflation.EvaluationFault.NamedFault namedFault = (ParameterInflation.EvaluationFault.NamedFault)external.Cause;
                        FSharpFunc<string, FSharpFunc<string, string>> pairFormat = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(
                            new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>(StringLookup.LookupString(-1667722736)));
                        // InvokeFast applies the curried two-argument formatter to the name and
                        // the detail in one call.
                        return FSharpFunc<string, string>.InvokeFast<string>(pairFormat, namedFault.Name, namedFault.Detail);
                }

            case RepeatError.CallError call:
                string message = SingleValueFormat(-1667737638).Invoke(call.Location.Description);
                // Throwing carries the errors, the location and the input and output parameters to
                // the caller in full, instead of flattening them into text.
                throw new CallException(message, call.Errors, call.Location, call.Inputs, call.Outputs);

            case RepeatError.NamedError named:
                // Title-cases the subject with invariant culture rules, so a subject such as "call
                // unit" becomes "Call Unit". The format then receives the title, the category and
                // the original subject.
                string title = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(named.Subject);
                FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> tripleFormat = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>(
                    new PrintfFormat<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>, Unit, string, string, Tuple<string, string, string>>(StringLookup.LookupString(-1667738047)));
                return FSharpFunc<string, string>.InvokeFast<string, string>(tripleFormat, title, named.Category, named.Subject);

            case RepeatError.ReasonError reason:
                // PrintFormatToStringThenFail formats the reason and raises it as an exception, so
                // this branch never returns normally.
                return PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, string>, string>(
                    new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(StringLookup.LookupString(-1667722582))).Invoke(reason.Reason);
        }

        if (error == RepeatError.Cancelled)
            throw new OperationCanceledException();

        if (error == RepeatError.Unhandled)
            return StringLookup.LookupString(-1667737612);

        // Generic is the only error that reaches this point, because every subclass and both other
        // singletons are handled above.
        return PrintfModule.PrintFormatToStringThen<string>(
            new PrintfFormat<string, Unit, string, string, Unit>(StringLookup.LookupString(-1667738111)));
    }

    /// <summary>
    /// Turns the runner's tuple into a result. The checks go in a fixed order: cancellation first,
    /// then any errors, then a missing table, so a cancelled call is reported as cancelled even if
    /// it also has errors.
    /// </summary>
    internal static Ply.Ply<FSharpResult<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError>> ResolveCallOutcome(Model model, ParameterBase[] arguments, bool cancelled, Error[] errors, Warning[] warnings, FSharpOption<Table> resultTable)
    {
        FSharpResult<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError> eval;

        if (cancelled)
        {
            eval = FSharpResult<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError>.NewError(RepeatError.Cancelled);
        }
        else if (errors.Length > 0)
        {
            // Output parameters are worked out from the same arguments so that the CallError can
            // report both sides of the failed call.
            ParameterBase[] outputParams = model.DatasetOutputParameters(arguments);
            eval = FSharpResult<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError>.NewError(new RepeatError.CallError(model.ModuleLocation, errors, arguments, outputParams));
        }
        else if (resultTable == null)
        {
            // A call with no errors but no table is still a failure, described only by the module
            // location.
            eval = FSharpResult<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError>.NewError(new RepeatError.ReasonError(model.ModuleLocation.Description));
        }
        else
        {
            Table t = resultTable.Value;
            FSharpOption<Dataset> ds;

            // An empty dataset counts as None, and every step rule shown treats None as "no
            // output", which ends the loop or makes that pass final.
            if (t.Output.Dataset.Length == 0)
                ds = null;
            else
                ds = FSharpOption<Dataset>.Some(t.Output.Dataset);

            eval = FSharpResult<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError>.NewOk(Tuple.Create(ds, warnings));
        }

        // The result is already computed, so it is wrapped as a completed Ply value.
        return new Ply.Ply<FSharpResult<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError>>(eval);
    }

    /// <summary>
    /// Runs the captured call as a task; its error results are RepeatError values, as produced by
    /// ResolveCallOutcome.
    /// </summary>
    internal static Task<FSharpResult<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError>> RunCallAsync(CallRunner caller, Model model, EvaluationContext context, ParameterBase[] arguments, FSharpOption<Dataset> dataset)
    {
        return Ply.TplPrimitives.runAsTask(new ResolveDatasetThunk(caller, model, context, arguments, dataset));
    }

    /// <summary>
    /// The Infinite mode's rule: each present output is kept, and the first missing output ends the
    /// loop with all kept datasets' fields appended in call order. For example, outputs A, then B,
    /// then none leave Datasets as [B; A], and this is reversed to A, B before appendMany.
    /// </summary>
    internal static RepeatStep AppendDatasetFields(CancellationToken token, FSharpOption<Dataset> output, RepeatState state)
    {
        if (output != null)
            return new RepeatStep.ContinueStep(new RepeatState(state.Remaining, FSharpList<Dataset>.Cons(output.Value, state.Datasets), state.Current));

        // Reverse undoes the newest-first order built by Cons.
        IEnumerable<Field[]> collected = state.Datasets.Reverse().Select(dataset => dataset.Fields);
        Field[] fields = DatasetModule.appendMany(token, collected);

        return new RepeatStep.DoneStep(FSharpOption<Field[]>.Some(fields));
    }

    /// <summary>
    /// The Single mode's rule: the state passes through unchanged, and a missing output ends with
    /// no fields, so the input's fields are used.
    /// </summary>
    internal static RepeatStep ContinueIfPresent<T>(FSharpOption<T> output, RepeatState state)
    {
        if (output != null)
            return new RepeatStep.ContinueStep(state);

        return new RepeatStep.DoneStep(null);
    }

    /// <summary>
    /// The Empty mode's rule: only the most recent output is kept. When output stops, that output's
    /// fields are the result, or an empty array if no pass ever produced one.
    /// </summary>
    internal static RepeatStep KeepLatestDataset(FSharpOption<Dataset> output, RepeatState state)
    {
        if (output != null)
            return new RepeatStep.ContinueStep(new RepeatState(state.Remaining, FSharpList<Dataset>.Cons(output.Value, FSharpList<Dataset>.Empty), state.Current));

        // The list holds at most one dataset here, because every continuing pass replaces it with
        // a one-item list.
        FSharpOption<Dataset> latest = ListModule.TryHead(state.Datasets);
        Field[] fields = latest != null ? latest.Value.Fields : Array.Empty<Field>();

        return new RepeatStep.DoneStep(FSharpOption<Field[]>.Some(fields));
    }

    /// <summary>
    /// T is the type of the output option, which DispatchStepAsync always supplies as a Dataset.
    /// </summary>
    internal static Task<RepeatStep> DelayThenStepAsync<T>(FSharpOption<TimeSpan> delay, FSharpOption<T> output, RepeatState state, CancellationToken token)
    {
        return Ply.TplPrimitives.runAsTask(new DelayedStepThunk<T>(delay, output, state, token));
    }

    internal static Task<RepeatStep> DelayThenDatasetStepAsync(FSharpOption<TimeSpan> delay, FSharpOption<Dataset> output, RepeatState state, CancellationToken token)
    {
        return Ply.TplPrimitives.runAsTask(new DelayedDatasetStepThunk(delay, output, state, token));
    }

    /// <summary>
    /// Maps a mode to its step rule: DelayedRepeat and TimeoutRepeat go to their delayed thunks,
    /// Single to ContinueIfPresent, Empty to KeepLatestDataset, and anything else to
    /// AppendDatasetFields.
    /// </summary>
    internal static Task<RepeatStep> DispatchStepAsync(CancellationToken token, RepeatMode mode, FSharpOption<Dataset> output, RepeatState state)
    {
        if (mode is RepeatMode.DelayedRepeat delayed)
            return DelayThenStepAsync(delayed.Delay, output, state, token);

        if (mode is RepeatMode.TimeoutRepeat timeout)
            return DelayThenDatasetStepAsync(timeout.Timeout, output, state, token);

        if (mode == RepeatMode.Single)
            return Task.FromResult(ContinueIfPresent(output, state));

        if (mode == RepeatMode.Empty)
            return Task.FromResult(KeepLatestDataset(output, state));

        // Infinite is the only mode left by this point, so it gets the append-all rule.
        return Task.FromResult(AppendDatasetFields(token, output, state));
    }

    /// <summary>
    /// Applied after every step. A ContinueStep has its Remaining lowered by one, if it is set, and
    /// its Current set to this pass's output, so the next call works on the latest dataset.
    /// FailStep and DoneStep pass through unchanged.
    /// </summary>
    private static RepeatStep DecrementIterationLimit(RepeatStep step, FSharpOption<Dataset> output)
    {
        if (step is RepeatStep.ContinueStep next)
        {
            RepeatState current = next.State;
            FSharpOption<int> remaining;

            if (current.Remaining != null)
                remaining = FSharpOption<int>.Some(current.Remaining.Value - 1);
            else
                remaining = null;

            // For example, with a limit of 3, three continuing passes take Remaining to 2, 1 and
            // 0, and the fourth pass then fails in ExecuteIterationAsync.
            return new RepeatStep.ContinueStep(new RepeatState(remaining, current.Datasets, output));
        }

        return step;
    }

    /// <summary>
    /// Runs one pass. It refuses to run once the limit is used up, and otherwise calls the runner,
    /// records the warnings, applies the mode's step rule and then decrements the limit.
    /// </summary>
    internal static Task<FSharpResult<RepeatStep, RepeatError>> ExecuteIterationAsync(RepeatState state, IterationContext context, Model model, ParameterBase[] arguments, List<Warning> warnings)
    {
        // This check runs before the call, so a limit of n allows exactly n calls. The limit fails
        // only if the nth pass still asks to continue.
        if (state.Remaining != null && state.Remaining.Value == 0)
        {
            string name;

            switch (context.Callable.Type)
            {
                case CallableUnitType.Module:
                    name = context.Callable.ModuleName.GetTextValue(context.Evaluation.Model.Parameters, null, false);
                    break;
                case CallableUnitType.Project:
                    name = context.Callable.ProjectFileName.GetPathValue(context.Evaluation.Model.Parameters, null);
                    break;
                default:
                    // Only Module and Project callables are expected here; any other type is
                    // raised as a system failure.
                    name = Helper.systemfail<string>(StringLookup.LookupString(-1667737801));
                    break;
            }

            // The callable's name goes in as the category and its type name as the subject, which
            // is the order ErrorMessage's format receives them in.
            return Task.FromResult(FSharpResult<RepeatStep, RepeatError>.NewError(new RepeatError.NamedError(name, context.Callable.TypeName)));
        }

        // The taskResult bind stops at the first error, so a failed call skips the dispatch and
        // decrement steps entirely.
        return Helper.taskResult.Bind(RunCallAsync(context.Runner, model, context.Evaluation, arguments, state.Current),
            FSharpFunc<Tuple<FSharpOption<Dataset>, Warning[]>, Task<FSharpResult<RepeatStep, RepeatError>>>.FromConverter(outcome =>
            {
                FSharpOption<Dataset> output = outcome.Item1;
                // Warnings are added to the shared list before the step is chosen, so they are
                // kept even when this pass ends the loop.
                warnings.AddRange(outcome.Item2);

                return Helper.taskResult.Bind(DispatchStepAsync(context.Evaluation.CancellationToken, context.Mode, output, state),
                    FSharpFunc<RepeatStep, Task<FSharpResult<RepeatStep, RepeatError>>>.FromConverter(step =>
                        Task.FromResult(FSharpResult<RepeatStep, RepeatError>.NewOk(DecrementIterationLimit(step, output)))));
            }));
    }

    /// <summary>
    /// Stores a pass's outcome in the shared ref. An error is wrapped as a FailStep, which makes
    /// the loop condition false and ends the loop.
    /// </summary>
    internal static Ply.Ply<Unit> StoreStepResult(FSharpRef<RepeatStep> executionResult, FSharpResult<RepeatStep, RepeatError> result)
    {
        if (!result.IsError)
        {
            executionResult.contents = result.ResultValue;
            return Ply.TplPrimitives.zero;
        }

        executionResult.contents = new RepeatStep.FailStep(result.ErrorValue);
        return Ply.TplPrimitives.zero;
    }

    /// <summary>
    /// Reads the final step after the loop. The loop exits only when the ref no longer holds a
    /// ContinueStep, so finding one here is raised as a system failure, and any other step must be
    /// a DoneStep.
    /// </summary>
    private static Ply.Ply<FSharpResult<Tuple<FSharpOption<Field[]>, Warning[]>, RepeatError>> CollectResult(List<Warning> warnings, FSharpRef<RepeatStep> executionResult)
    {
        RepeatStep step = executionResult.contents;
        FSharpResult<Tuple<FSharpOption<Field[]>, Warning[]>, RepeatError> result;

        if (step is RepeatStep.FailStep failed)
            result = FSharpResult<Tuple<FSharpOption<Field[]>, Warning[]>, RepeatError>.NewError(failed.Error);
        else if (step is RepeatStep.ContinueStep)
            result = Helper.systemfail<FSharpResult<Tuple<FSharpOption<Field[]>, Warning[]>, RepeatError>>(StringLookup.LookupString(-1667737881));
        else
            result = FSharpResult<Tuple<FSharpOption<Field[]>, Warning[]>, RepeatError>.NewOk(Tuple.Create(((RepeatStep.DoneStep)step).Fields, warnings.ToArray()));

        return new Ply.Ply<FSharpResult<Tuple<FSharpOption<Field[]>, Warning[]>, RepeatError>>(result);
    }

    /// <summary>
    /// Drives the whole loop as one task, and returns the final fields along with every warning
    /// gathered across the passes.
    /// </summary>
    internal static Task<FSharpResult<Tuple<FSharpOption<Field[]>, Warning[]>, RepeatError>> EvaluateArgumentsAsync(IterationContext context, Model model, ParameterBase[] arguments)
    {
        return Ply.TplPrimitives.runAsTask(FSharpFunc<Unit, Ply.Ply<FSharpResult<Tuple<FSharpOption<Field[]>, Warning[]>, RepeatError>>>.FromConverter(_ =>
        {
            List<Warning> collectedWarnings = new List<Warning>();
            Dataset input = context.Input.Dataset;

            // The first state uses the context's limit, no kept datasets, and the input dataset as
            // the first call's dataset. Starting as a ContinueStep guarantees that the loop body
            // runs at least once.
            FSharpRef<RepeatStep> executionResult = new FSharpRef<RepeatStep>(
                new RepeatStep.ContinueStep(new RepeatState(context.Limit, FSharpList<Dataset>.Empty, FSharpOption<Dataset>.Some(input))));

            // combine runs the while loop to completion first, and only then collects the result
            // from the shared ref.
            return Ply.TplPrimitives.combine(
                Ply.TplPrimitives.whileLoop(
                    FSharpFunc<Unit, bool>.FromConverter(__ => executionResult.contents is RepeatStep.ContinueStep),
                    new StepLoopBody(context, model, arguments, collectedWarnings, executionResult)),
                FSharpFunc<Unit, Ply.Ply<FSharpResult<Tuple<FSharpOption<Field[]>, Warning[]>, RepeatError>>>.FromConverter(__ => CollectResult(collectedWarnings, executionResult)));
        }));
    }

    /// <summary>
    /// Turns the action's repeat settings into a mode. Unknown enum values are raised as system
    /// failures rather than returned as errors.
    /// </summary>
    internal static FSharpResult<RepeatMode, RepeatError> ParseRepeatMode(ParameterCollection paramCol, RepeatAction action)
    {
        switch (action.RepeatType)
        {
            case RepeatType.Once:
                RepeatMode untilMode;

                switch (action.UntilRepeatMode)
                {
                    // The mapping is fixed: Success gives Single, Failure gives Empty, and
                    // MaximumOne gives Infinite.
                    case UntilRepeatMode.Success:
                        untilMode = RepeatMode.Single;
                        break;
                    case UntilRepeatMode.Failure:
                        untilMode = RepeatMode.Empty;
                        break;
                    case UntilRepeatMode.MaximumOne:
                        untilMode = RepeatMode.Infinite;
                        break;
                    default:
                        untilMode = Helper.systemfail<RepeatMode>(StringLookup.LookupString(-1667737771));
                        break;
                }

                return FSharpResult<RepeatMode, RepeatError>.NewOk(untilMode);

            case RepeatType.DoWhile:
                FSharpResult<FSharpOption<TimeSpan>, RepeatError> delay;

                if (action.UseDelay)
                {
                    int? intDelay = action.Delay.GetIntValue(paramCol, action.FirstInput);

                    // The delay must be a whole number of seconds from 1 to 99999. For example, 0,
                    // 100000 or a missing value gives Unhandled, and 30 gives a 30-second delay.
                    if (!intDelay.HasValue || intDelay.Value < 1 || intDelay.Value > 99999)
                        delay = FSharpResult<FSharpOption<TimeSpan>, RepeatError>.NewError(RepeatError.Unhandled);
                    else
                        delay = FSharpResult<FSharpOption<TimeSpan>, RepeatError>.NewOk(FSharpOption<TimeSpan>.Some(TimeSpan.FromSeconds(intDelay.Value)));
                }
                else
                {
                    delay = FSharpResult<FSharpOption<TimeSpan>, RepeatError>.NewOk(null);
                }

                // A bad delay is returned before WhileRepeatMode is read, so an invalid mode
                // setting is not reported in that case.
                if (delay.IsError)
                    return FSharpResult<RepeatMode, RepeatError>.NewError(delay.ErrorValue);

                RepeatMode whileMode;

                switch (action.WhileRepeatMode)
                {
                    case WhileRepeatMode.ExecutionSuccess:
                        whileMode = new RepeatMode.DelayedRepeat(delay.ResultValue);
                        break;
                    case WhileRepeatMode.ExecutionFailure:
                        whileMode = new RepeatMode.TimeoutRepeat(delay.ResultValue);
                        break;
                    default:
                        whileMode = Helper.systemfail<RepeatMode>(StringLookup.LookupString(-1667737734));
                        break;
                }

                return FSharpResult<RepeatMode, RepeatError>.NewOk(whileMode);

            default:
                return Helper.systemfail<FSharpResult<RepeatMode, RepeatError>>(StringLookup.LookupString(-1667739493));
        }
    }

    /// <summary>
    /// Checks the fail-after count first and the repeat mode second, stopping at the first error,
    /// and then bundles everything into an IterationContext.
    /// </summary>
    internal static FSharpResult<IterationContext, RepeatError> BuildIterationContext(CallRunner caller, EvaluationContext context, RepeatAction action)
    {
        FSharpResult<FSharpOption<int>, RepeatError> failAfter;

        if (action.UseFailAfterIterations)
        {
            int? iterations = action.FailAfterIterations.GetIntValue(context.Model.Parameters, action.FirstInput);

            // Missing or non-positive counts give the Generic error; for example, 0 fails and 1
            // allows a single call.
            if (!iterations.HasValue || iterations.Value < 1)
                failAfter = FSharpResult<FSharpOption<int>, RepeatError>.NewError(RepeatError.Generic);
            else
                failAfter = FSharpResult<FSharpOption<int>, RepeatError>.NewOk(FSharpOption<int>.Some(iterations.Value));
        }
        else
            failAfter = FSharpResult<FSharpOption<int>, RepeatError>.NewOk(null);

        // Because the binds are nested, ParseRepeatMode runs only when the iteration count is
        // valid.
        return Helper.result.Bind(failAfter, FSharpFunc<FSharpOption<int>, FSharpResult<IterationContext, RepeatError>>.FromConverter(limit =>
            Helper.result.Bind(ParseRepeatMode(context.Model.Parameters, action), FSharpFunc<RepeatMode, FSharpResult<IterationContext, RepeatError>>.FromConverter(mode =>
            {
                FSharpOption<string> rn;

                if (action.UseDefaultResultTable)
                    rn = null;
                else
                    rn = FSharpOption<string>.Some(action.ResultTableName);

                return FSharpResult<IterationContext, RepeatError>.NewOk(new IterationContext(action.FirstInput, context, action.CallableUnitDefinition, action.CallParameters, caller, mode, limit, rn));
            }))));
    }

    /// <summary>
    /// Sets up the callable and runs the loop. Context errors, inflation faults and loop errors all
    /// short-circuit through the taskResult binds into one RepeatError result.
    /// </summary>
    internal static Task<FSharpResult<ActionResult, RepeatError>> ExecuteRepeatAsync(CallRunner caller, EvaluationContext context, RepeatAction action)
    {
        return Helper.taskResult.Bind(BuildIterationContext(caller, context, action), FSharpFunc<IterationContext, Task<FSharpResult<ActionResult, RepeatError>>>.FromConverter(iteration =>
        {
            Model newModel = CallActionHelpers.LoadCallableModel(iteration.Evaluation.Model, iteration.Callable);
            // The result table must be selected on the new model before parameters are inflated or
            // any call is run against it.
            CallActionHelpers.SelectTable(newModel, iteration.ResultTable);

            // Parameters are inflated against the caller's model parameters and the input dataset,
            // and this happens once, before the loop, so every pass reuses the same arguments.
            FSharpResult<ParameterBase[], ParameterInflation.EvaluationFault> inflate = ParameterInflation.Inflate(newModel, iteration.Evaluation.Model.Parameters, iteration.CallArguments, iteration.Input);

            FSharpResult<ParameterBase[], RepeatError> g = inflate.IsError
                ? FSharpResult<ParameterBase[], RepeatError>.NewError(new RepeatError.ExternalError(inflate.ErrorValue))
                : FSharpResult<ParameterBase[], RepeatError>.NewOk(inflate.ResultValue);

            return Helper.taskResult.Bind(g, FSharpFunc<ParameterBase[], Task<FSharpResult<ActionResult, RepeatError>>>.FromConverter(inflated =>
                Helper.taskResult.Bind(EvaluateArgumentsAsync(iteration, newModel, inflated), FSharpFunc<Tuple<FSharpOption<Field[]>, Warning[]>, Task<FSharpResult<ActionResult, RepeatError>>>.FromConverter(outcome =>
                {
                    Field[] fields;

                    // Fields produced by the loop are rebuilt through action.NewField using only
                    // their name and column. When the loop produced none, the input dataset's
                    // fields are passed through.
                    if (outcome.Item1 != null)
                        fields = Array.ConvertAll(outcome.Item1.Value, field => action.NewField(field.Name, field.Column, null, null, null));
                    else
                        fields = iteration.Input.Dataset.Fields;

                    // Only the fields and the gathered warnings carry information; the string
                    // array is empty and the last value is null.
                    return Task.FromResult(FSharpResult<ActionResult, RepeatError>.NewOk(new ActionResult(fields, Array.Empty<string>(), outcome.Item2, null)));
                }))));
        }));
    }

    /// <summary>
    /// ErrorMessage is the converter for the error case, so errors it throws for instead of
    /// returning a message surface as exceptions from this point.
    /// </summary>
    internal static Ply.Ply<ActionResult> ToActionPly(FSharpResult<ActionResult, RepeatError> result)
    {
        return new Ply.Ply<ActionResult>(Result.failError<RepeatError, ActionResult>(FSharpFunc<RepeatError, string>.FromConverter(ErrorMessage), result));
    }

    /// <summary>
    /// Runs the captured repeat action as a task of the final ActionResult.
    /// </summary>
    internal static Task<ActionResult> ExecuteRepeatActionAsync(CallRunner caller, EvaluationContext context, RepeatAction action)
    {
        return Ply.TplPrimitives.runAsTask(new RepeatActionThunk(caller, context, action));
    }
}
