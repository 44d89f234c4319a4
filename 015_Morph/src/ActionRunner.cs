/*
 * Runs a model's actions inside a RunSession2 and turns their outcomes into output datasets,
 * deduplicated error lists and progress reports, all built as Ply task steps. Each small sealed
 * class is an F# function object that captures session, action, stopwatch, enumerator or awaiter
 * state, so a step can be handed to Ply primitives such as combine, tryWith, tryFinally and
 * whileLoop. HiddenActionGuard and ActionResultBuilder decide whether an action really runs or
 * just passes its input fields through, and FinishActionRun completes a run by registering
 * disposals, storing the output dataset and stopping the action's stopwatch. RunGroupsByOutput
 * runs table steps grouped by output index in ascending order and then yields the session's
 * IsEnabled flag, which cancellation sets to true. ModelLocationCheck rejects a model whose
 * location is already on the current call chain before continuing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Morph.DataServices;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;

internal static partial class ActionRunner
{
    /// <summary>
    /// Packs a finished model run into the shared result tuple (success, errors, warnings, table).
    /// The caller's extra warnings come first, followed by the warnings the model itself collected,
    /// so for extras [w1] and model warnings [w2, w3] the result holds [w1, w2, w3]. The success
    /// flag is passed through unchanged and never recomputed from the error list.
    /// </summary>
    internal static Ply.Ply<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> BuildModelResult(Morph.Engine.Model model, Warning[] extraWarnings, bool success)
    {
        // Errors and warnings are read from the model at this point, so anything recorded on the
        // model after this call is not included.
        Error[] errors = ModelServices.CollectErrors(model);
        Warning[] warnings = ModelServices.CollectWarnings(model);
        Warning[] warnings2 = ArrayModule.Concat<Warning>(new Warning[][]
        {
            extraWarnings,
            warnings
        });
        // The table is copied as an option; a model with no table yields None in the tuple.
        FSharpOption<Table> table = model.Table;
        return new Ply.Ply<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>(new Tuple<bool, Error[], Warning[], FSharpOption<Table>>(success, errors, warnings2, table));
    }

    /// <summary>
    /// Always throws, so it never returns a value; the generic return type lets it stand in any
    /// expression position that expects a value of some type.
    /// </summary>
    internal static T ThrowUnsupported<T>(Unit unit)
    {
        throw new Exception(StringLookup.LookupString(-1667703321));
    }

    /// <summary>
    /// Wraps the action's result with its field arrays rewritten by FieldsTransform, which
    /// compresses every field, checks column lengths and sanitizes names. The Ply is built already
    /// completed, so no awaiting takes place here.
    /// </summary>
    internal static Ply.Ply<ActionResult> RunActionWithContext(ActionBase action, EvaluationContext context, ActionResult result)
    {
        return new Ply.Ply<ActionResult>(ActionResults.MapFields(new FieldsTransform(action, context), result));
    }

    /// <summary>
    /// Completes one action run: registers any disposal the result carries with the session, turns
    /// the result fields into a dataset, stops the timer, records warnings and the output dataset,
    /// and computes totals for the last action of a reported table. The order matters: the timer is
    /// stopped before the later bookkeeping, so the elapsed time covers only the run itself, and
    /// StopwatchResetter, which resets only a running timer, then leaves this measured time alone.
    /// </summary>
    internal static Ply.Ply<Error[]> FinishActionRun(RunSession2 session, ActionBase action, Stopwatch timer, ActionResult result)
    {
        RunSessionDisposal runSessionDisposal = session.SessionConfig.Disposal;
        // Registering through the session's disposal collection ties the action's disposal to the
        // session's lifetime instead of the action's.
        FSharpFunc<ActionDisposal, Unit> register = new DisposalRegistrar(runSessionDisposal);
        FSharpOption<ActionDisposal> actionDisposal = result.disposal;
        // A null option is None in F#, so results without a disposal skip registration.
        if (actionDisposal != null)
        {
            register.Invoke(actionDisposal.Value);
        }
        Dataset dataset = DatasetModule.New(result.fields);
        timer.Stop();
        session.HandleWarnings(action, result);
        session.SetOutputDataset(action, dataset);
        // Totals are only computed once per table, on its last action, and only when the module
        // has a report to fill.
        if (action.IsLastInTable && action.Module.Report != null)
        {
            Totals.Calculate(action);
        }
        // Finishing always reports an empty error array; errors from a failing run arrive by
        // another path.
        return Ply.TplPrimitives.combine<Error[]>(Ply.TplPrimitives.zero, EmptyErrorsResult.Instance);
    }

    /// <summary>
    /// Keeps only LicenseRestrictionError instances. The result is always Some, even when nothing
    /// matches, so callers get Some of an empty array rather than None.
    /// </summary>
    internal static Ply.Ply<FSharpOption<Error[]>> FilterLicenseErrors(Error[] errors)
    {
        Error[] licenseErrors = ArrayModule.Filter<Error>(LicenseErrorMatcher.Instance, errors);
        return new Ply.Ply<FSharpOption<Error[]>>(FSharpOption<Error[]>.Some(licenseErrors));
    }

    /// <summary>
    /// Stores an action's run errors on the action. None leaves RunErrors untouched; Some of an
    /// empty array clears RunErrors back to None; a non-empty array is stored only while the
    /// session has not been cancelled, so errors raised by a cancelled run are dropped.
    /// </summary>
    internal static Ply.Ply<Unit> ApplyRunErrors(RunSession2 session, ActionBase action, FSharpOption<Error[]> runErrors)
    {
        if (runErrors != null)
        {
            Error[] value = runErrors.Value;
            // An empty error array means the action succeeded, so any errors from an earlier run
            // are cleared.
            if (value != null && value.Length == 0)
            {
                action.RunErrors = null;
                return Ply.TplPrimitives.zero;
            }

            if (!session.StopToken.IsCancellationRequested)
            {
                // Errors are deduplicated by message text, keeping the first of each; errors of
                // different types with the same message collapse into one. For messages [A, B, A]
                // the stored array is [A, B].
                action.RunErrors = FSharpOption<Error[]>.Some(SeqModule.ToArray<Error>(SeqModule.DistinctBy<Error, string>(ErrorMessageSelector.Instance, value)));
                // Listeners are only told about the action when it has ended in the Error state;
                // other states store the errors silently.
                if (action.State == ActionState.Error)
                {
                    FSharpOption<IProgress<RunActionEventArgs>> progress = session.ActionEventProgress;
                    if (progress != null)
                    {
                        progress.Value.Report(new RunActionEventArgs(action));
                    }
                }
            }
        }

        return Ply.TplPrimitives.zero;
    }

    /// <summary>
    /// Decides whether the chain may continue to the next action and invalidates the previous
    /// action's first output when its data may be stale. An action whose own output is invalid
    /// stops the chain with false. Otherwise the cache mode's tag picks the rule, and the chain
    /// continues with ActionChainStep over the remaining actions.
    /// </summary>
    internal static Ply.Ply<bool> CheckOutputInvalidation(RunSession2 session, FSharpOption<ActionBase> previous, FSharpList<ActionBase> remaining, ActionBase action, Unit unit)
    {
        if (!action.IsOutputValid)
        {
            return new Ply.Ply<bool>(false);
        }

        // Tags are the cases of an F# union on the session's cache mode; only 0, 2 and all others
        // are told apart here.
        switch (session.CacheMode.Tag)
        {
            // Tag 0 never invalidates anything.
            case 0:
                break;
            // Tag 2 invalidates the previous output whenever the table is considered changed,
            // whether or not further actions remain.
            case 2:
                if (previous != null)
                {
                    bool tableChanged;
                    // The table only counts as unchanged when the previous action ended its table
                    // and the model's current table is structurally equal to that action's table;
                    // every other case, including a model with no table, counts as changed.
                    if (previous.Value.IsLastInTable && session.Model.Table != null)
                    {
                        tableChanged = !LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Table>(session.Model.Table.Value, previous.Value.Table);
                    }
                    else
                    {
                        tableChanged = true;
                    }
                    if (tableChanged)
                    {
                        MetaDataset.Invalidate(previous.Value.Output[0]);
                    }
                }
                break;
            default:
                // All other tags act only when a previous action exists and at least one action
                // remains in the list.
                if (previous != null && remaining.Length > 0)
                {
                    bool tableChanged;
                    if (previous.Value.IsLastInTable && session.Model.Table != null)
                    {
                        tableChanged = !LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Table>(session.Model.Table.Value, previous.Value.Table);
                    }
                    else
                    {
                        tableChanged = true;
                    }
                    // Unlike tag 2, the previous output is never invalidated here when the
                    // previous action ended its table, because tableChanged is true only for an
                    // unequal table in that case, and the extra condition then excludes it.
                    if (tableChanged && !previous.Value.IsLastInTable)
                    {
                        MetaDataset.Invalidate(previous.Value.Output[0]);
                    }
                }
                break;
        }

        // combine starts from the completed zero step and continues with ActionChainStep, which
        // carries the remaining list and the current action.
        return Ply.TplPrimitives.combine<bool>(Ply.TplPrimitives.zero, new ActionChainStep(remaining, action, session));
    }

    /// <summary>
    /// Invalidates the referenced action when it is not ready; a ready action is left as it is.
    /// Either way the step completes at once.
    /// </summary>
    internal static Ply.Ply<Unit> ContinueWhenReady(ActionRef actionRef, bool ready)
    {
        if (!ready)
        {
            actionRef.Invalidate();
        }
        return Ply.TplPrimitives.zero;
    }

    /// <summary>
    /// Same rule for an execution step: invalidate it only when the check reported it invalid.
    /// </summary>
    internal static Ply.Ply<Unit> ContinueWhenValid(ExecutionStep step, bool valid)
    {
        if (!valid)
        {
            step.Invalidate();
        }
        return Ply.TplPrimitives.zero;
    }

    /// <summary>
    /// Loops while the enumerator can move forward, running each group in turn through
    /// GroupRunStep; the enumerator is shared, so Current is read only after MoveNext returned
    /// true.
    /// </summary>
    internal static Ply.Ply<Unit> ProcessGroupsLoop(RunSession2 session, IEnumerator<Tuple<int, ExecutionStep[]>> enumerator)
    {
        return Ply.TplPrimitives.whileLoop(new EnumeratorMoveNext(enumerator), new GroupRunStep(session, enumerator));
    }

    /// <summary>
    /// Runs the table nodes of the given items group by group. Steps are grouped by OutputIndex and
    /// the groups are sorted by that key, so steps with indexes [2, 0, 2] run as group 0 and then
    /// group 2 with both of its steps. The enumerator is disposed in a finally step even if a group
    /// fails, and CancellationCheckStep then returns the session's IsEnabled flag.
    /// </summary>
    internal static Ply.Ply<bool> RunGroupsByOutput(RunSession2 session, ActionItem[] items, Unit unit)
    {
        Tuple<int, ExecutionStep[]>[] groups = ArrayModule.SortBy<Tuple<int, ExecutionStep[]>, int>(GroupKeySelector.Instance, ArrayModule.GroupBy<ExecutionStep, int>(OutputIndexSelector.Instance, DependencyAnalysis.SelectTableNodes(items)));
        // The cast to IEnumerable gives a typed enumerator; the array's own non-generic one would
        // yield objects.
        IEnumerator<Tuple<int, ExecutionStep[]>> enumerator = ((IEnumerable<Tuple<int, ExecutionStep[]>>)groups).GetEnumerator();
        // tryFinally guarantees EnumeratorDisposer runs after the loop whether it completes or
        // throws.
        return Ply.TplPrimitives.combine<bool>(Ply.TplPrimitives.tryFinally<Unit>(new EnumerateGroupsStep(session, enumerator), new EnumeratorDisposer(enumerator)), new CancellationCheckStep(session));
    }

    internal sealed partial class AwaitUnitContinuation : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
        /// <summary>
        /// Awaiter of a pending unit task that this continuation resumes from.
        /// </summary>
        public TaskAwaiter<Unit> UnitAwaiter;

        internal AwaitUnitContinuation(TaskAwaiter<Unit> unitAwaiter)
        {
            UnitAwaiter = unitAwaiter;
        }
    }

    /// <summary>
    /// Captures a model so trimming can be passed around as a one-argument function over
    /// TrimTableAction; each call delegates to TrimTableActions.TrimTable with that model.
    /// </summary>
    internal sealed class TrimTableFunc : FSharpFunc<TrimTableAction, Field[]>
    {
        public Morph.Engine.Model SourceModel;

        internal TrimTableFunc(Morph.Engine.Model sourceModel)
        {
            SourceModel = sourceModel;
        }

        public override Field[] Invoke(TrimTableAction action)
        {
            return TrimTableActions.TrimTable(SourceModel, action);
        }
    }

    internal sealed partial class ModelValidationContinuation : FSharpFunc<Unit, Ply.Ply<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>>
    {
        public Morph.Engine.Model SourceModel;
        public Warning[] Warnings;
        public TaskAwaiter<bool> ValidationAwaiter;

        internal ModelValidationContinuation(Morph.Engine.Model sourceModel, Warning[] warnings, TaskAwaiter<bool> validationAwaiter)
        {
            SourceModel = sourceModel;
            Warnings = warnings;
            ValidationAwaiter = validationAwaiter;
        }
    }

    /// <summary>
    /// Reads the step's action validity each time it is invoked rather than once at construction,
    /// so later invalidation is seen.
    /// </summary>
    internal sealed class OutputValidityCheck : FSharpFunc<Unit, Ply.Ply<bool>>
    {
        public ExecutionStep Output;

        internal OutputValidityCheck(ExecutionStep output)
        {
            Output = output;
        }

        public override Ply.Ply<bool> Invoke(Unit unit)
        {
            return new Ply.Ply<bool>(Output.Action.IsOutputValid);
        }
    }

    /// <summary>
    /// Predicate used by FilterLicenseErrors; one shared instance is enough because it holds no
    /// state.
    /// </summary>
    internal sealed class LicenseErrorMatcher : FSharpFunc<Error, bool>
    {
        internal LicenseErrorMatcher()
        {
        }

        internal static readonly LicenseErrorMatcher Instance = new LicenseErrorMatcher();

        public override bool Invoke(Error error)
        {
            return error is LicenseRestrictionError;
        }
    }

    internal sealed partial class ActionRunStep : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
        public RunSession2 RunContext;
        public ActionBase Action;

        internal ActionRunStep(RunSession2 runContext, ActionBase action)
        {
            RunContext = runContext;
            Action = action;
        }
    }

    /// <summary>
    /// Runs an action under its stopwatch with a guaranteed cleanup: TimedRunStep does the work and
    /// StopwatchResetter runs afterwards in every case. A normal run stops the timer first, so its
    /// elapsed time survives; a run that throws leaves the timer running, so the resetter clears it
    /// to zero.
    /// </summary>
    internal sealed class TimedActionRun : FSharpFunc<Unit, Ply.Ply<Error[]>>
    {
        public RunSession2 RunContext;
        public ActionBase Action;
        public Stopwatch Timer;

        internal TimedActionRun(RunSession2 runContext, ActionBase action, Stopwatch timer)
        {
            RunContext = runContext;
            Action = action;
            Timer = timer;
        }

        public override Ply.Ply<Error[]> Invoke(Unit unit)
        {
            return Ply.TplPrimitives.tryFinally<Error[]>(new TimedRunStep(RunContext, Action, Timer), new StopwatchResetter(Timer));
        }
    }

    internal sealed partial class AwaitBoolContinuation : FSharpFunc<Unit, Ply.Ply<bool>>
    {
        public TaskAwaiter<bool> Awaiter;

        internal AwaitBoolContinuation(TaskAwaiter<bool> awaiter)
        {
            Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Turns a model into a task by calling the session's RunModelAsync.
    /// </summary>
    internal sealed class ValidateModelTask : FSharpFunc<Morph.Engine.Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>>
    {
        public RunSession2 RunContext;

        internal ValidateModelTask(RunSession2 runContext)
        {
            RunContext = runContext;
        }

        public override Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> Invoke(Morph.Engine.Model model)
        {
            return RunContext.RunModelAsync(model);
        }
    }

    /// <summary>
    /// Key selector for the error deduplication in ApplyRunErrors.
    /// </summary>
    internal sealed class ErrorMessageSelector : FSharpFunc<Error, string>
    {
        internal ErrorMessageSelector()
        {
        }

        internal static readonly ErrorMessageSelector Instance = new ErrorMessageSelector();

        public override string Invoke(Error error)
        {
            return error.Message;
        }
    }

    /// <summary>
    /// Matches enabled actions of the four iterating kinds; a disabled iteration action returns
    /// false even if its type matches.
    /// </summary>
    internal sealed class IterationActionMatcher : FSharpFunc<ActionBase, bool>
    {
        internal IterationActionMatcher()
        {
        }

        internal static readonly IterationActionMatcher Instance = new IterationActionMatcher();

        public override bool Invoke(ActionBase action)
        {
            bool isIteration = action is IterateAction
                || action is IterateTableAction
                || action is IterateColumnAction
                || action is RepeatAction;
            return isIteration && !action.IsDisabled;
        }
    }

    internal sealed partial class AwaitErrorsContinuation : FSharpFunc<Unit, Ply.Ply<bool>>
    {
        public RunSession2 RunContext;
        public TaskAwaiter<Error[]> Awaiter;

        internal AwaitErrorsContinuation(RunSession2 runContext, TaskAwaiter<Error[]> awaiter)
        {
            RunContext = runContext;
            Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Two-argument optimized closure that forwards an error flag and status text to the session's
    /// run status reporting.
    /// </summary>
    internal sealed class ReportStatusFunc : OptimizedClosures.FSharpFunc<bool, string, Unit>
    {
        public RunSession2 RunContext;

        internal ReportStatusFunc(RunSession2 runContext)
        {
            RunContext = runContext;
        }

        public override Unit Invoke(bool isError, string status)
        {
            RunContext.ReportRunStatus(isError, status);
            // F# represents the unit value as null, so returning null is the unit result.
            return null;
        }
    }

    internal sealed partial class EnumeratorDisposer : FSharpFunc<Unit, Unit>
    {
        /// <summary>
        /// Enumerator over the sorted groups, disposed once the group loop ends.
        /// </summary>
        public IEnumerator<Tuple<int, ExecutionStep[]>> Enumerator;

        internal EnumeratorDisposer(IEnumerator<Tuple<int, ExecutionStep[]>> enumerator)
        {
            Enumerator = enumerator;
        }
    }

    internal sealed partial class AwaitDataStep : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
        public ActionRef Source;
        public TaskAwaiter<bool> Awaiter;

        internal AwaitDataStep(ActionRef source, TaskAwaiter<bool> awaiter)
        {
            Source = source;
            Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Identity function over an optional error; the input option is returned as it is.
    /// </summary>
    internal sealed class IdentityErrorOption : FSharpFunc<FSharpOption<Error>, FSharpOption<Error>>
    {
        internal IdentityErrorOption()
        {
        }

        internal static readonly IdentityErrorOption Instance = new IdentityErrorOption();

        public override FSharpOption<Error> Invoke(FSharpOption<Error> error)
        {
            return error;
        }
    }

    /// <summary>
    /// Produces a completed Ply holding an empty error array; it is the success value of
    /// FinishActionRun.
    /// </summary>
    internal sealed class EmptyErrorsResult : FSharpFunc<Unit, Ply.Ply<Error[]>>
    {
        internal EmptyErrorsResult()
        {
        }

        internal static readonly EmptyErrorsResult Instance = new EmptyErrorsResult();

        public override Ply.Ply<Error[]> Invoke(Unit unit)
        {
            return new Ply.Ply<Error[]>(Array.Empty<Error>());
        }
    }

    /// <summary>
    /// Post-processes an action's output fields: every field is compressed in parallel with the
    /// context's cancellation token, column lengths are checked, and field names are sanitized. A
    /// length mismatch goes to Helper.systemfail with the action's display name.
    /// </summary>
    internal sealed class FieldsTransform : FSharpFunc<Field[], Field[]>
    {
        public ActionBase Action;
        public EvaluationContext Context;

        internal FieldsTransform(ActionBase action, EvaluationContext context)
        {
            Action = action;
            Context = context;
        }

        public override Field[] Invoke(Field[] fields)
        {
            CancellationToken token = Context.CancellationToken;
            // Parallel.Map keeps the input order, so field positions in the output match the
            // input.
            Field[] compressed = ArrayModule.Parallel.Map<Field, Field>(new FieldCompressor(token), fields);
            // All columns of a dataset must have equal length; this check runs after compression
            // so it covers the fields actually returned.
            if (!DatasetModule.assertColumnLengths(compressed))
            {
                Helper.systemfail<Unit>(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(StringLookup.LookupString(-1667703715))).Invoke(Action.DisplayName));
            }
            // Names are sanitized against an empty array of existing fields, so only conflicts
            // within the new fields themselves are resolved.
            return Sanitizer.sanitizeNewFieldNames(Array.Empty<Field>(), compressed);
        }
    }

    /// <summary>
    /// Forwards a single string argument to the wrapped function; CurriedStringFunc returns one of
    /// these as its second stage.
    /// </summary>
    internal sealed class StringFuncWrapper : FSharpFunc<string, string>
    {
        public FSharpFunc<string, string> Inner;

        internal StringFuncWrapper(FSharpFunc<string, string> inner)
        {
            Inner = inner;
        }

        public override string Invoke(string text)
        {
            return Inner.Invoke(text);
        }
    }

    internal sealed partial class AwaitActionResultContinuation : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        public ActionBase Action;
        public EvaluationContext Context;
        public TaskAwaiter<ActionResult> Awaiter;

        internal AwaitActionResultContinuation(ActionBase action, EvaluationContext context, TaskAwaiter<ActionResult> awaiter)
        {
            Action = action;
            Context = context;
            Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Guards against a model calling into a module that is already running. The chain of locations
    /// is the session model's own location followed by its caller locations; if the model to run
    /// matches any of them, an exception is thrown instead of running it. Otherwise the check
    /// continues with LocationCheckStep, which receives the same location list.
    /// </summary>
    internal sealed class ModelLocationCheck : FSharpFunc<Unit, Ply.Ply<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>>
    {
        public RunSession2 RunContext;
        public Morph.Engine.Model Model;

        internal ModelLocationCheck(RunSession2 runContext, Morph.Engine.Model model)
        {
            RunContext = runContext;
            Model = model;
        }

        public override Ply.Ply<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> Invoke(Unit unit)
        {
            FSharpList<ModuleLocation> locations = FSharpList<ModuleLocation>.Cons(RunContext.Model.Location, RunContext.Model.CallerLocations);
            // Locations are compared with F# structural equality through SameLocationMatcher.
            bool isRecursive = SeqModule.Exists<ModuleLocation>(new SameLocationMatcher(Model), locations);
            if (isRecursive)
            {
                string message;
                // A match on the session's own location means the model calls itself, reported
                // with one description; a match further up the chain reports both the current and
                // the target location.
                if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<ModuleLocation>(RunContext.Model.Location, Model.Location))
                {
                    message = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(StringLookup.LookupString(-1667703401))).Invoke(RunContext.Model.Location.Description);
                    throw new Exception(message);
                }
                FSharpFunc<string, FSharpFunc<string, string>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>(StringLookup.LookupString(-1667703379)));
                // InvokeFast applies the curried two-argument formatter to both descriptions in
                // one call.
                message = FSharpFunc<string, string>.InvokeFast<string>(new CurriedStringFunc(format), RunContext.Model.Location.Description, Model.Location.Description);
                throw new Exception(message);
            }
            return Ply.TplPrimitives.combine<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>(Ply.TplPrimitives.zero, new LocationCheckStep(RunContext, Model, locations));
        }
    }

    internal sealed partial class AwaitOutputContinuation : FSharpFunc<Unit, Ply.Ply<bool>>
    {
        public RunSession2 RunContext;
        public ExecutionStep Output;
        public TaskAwaiter<Unit> Awaiter;

        internal AwaitOutputContinuation(RunSession2 runContext, ExecutionStep output, TaskAwaiter<Unit> awaiter)
        {
            RunContext = runContext;
            Output = output;
            Awaiter = awaiter;
        }
    }

    internal sealed partial class ActionCheckStep : FSharpFunc<Unit, Ply.Ply<bool>>
    {
        public RunSession2 RunContext;
        public ActionBase Action;

        internal ActionCheckStep(RunSession2 runContext, ActionBase action)
        {
            RunContext = runContext;
            Action = action;
        }
    }

    /// <summary>
    /// Turns a model into a task by calling the session's RunModelAsync.
    /// </summary>
    internal sealed class RunModelTask : FSharpFunc<Morph.Engine.Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>>
    {
        public RunSession2 RunContext;

        internal RunModelTask(RunSession2 runContext)
        {
            RunContext = runContext;
        }

        public override Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> Invoke(Morph.Engine.Model model)
        {
            return RunContext.RunModelAsync(model);
        }
    }

    /// <summary>
    /// Adapts ProcessGroupsLoop to a unit-taking function so it can be the body of tryFinally in
    /// RunGroupsByOutput.
    /// </summary>
    internal sealed class EnumerateGroupsStep : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
        public RunSession2 RunContext;
        public IEnumerator<Tuple<int, ExecutionStep[]>> Enumerator;

        internal EnumerateGroupsStep(RunSession2 runContext, IEnumerator<Tuple<int, ExecutionStep[]>> enumerator)
        {
            RunContext = runContext;
            Enumerator = enumerator;
        }

        public override Ply.Ply<Unit> Invoke(Unit unit)
        {
            return ProcessGroupsLoop(RunContext, Enumerator);
        }
    }

    internal sealed partial class DataCheckStep : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
        public RunSession2 RunContext;
        public ActionRef Source;

        internal DataCheckStep(RunSession2 runContext, ActionRef source)
        {
            RunContext = runContext;
            Source = source;
        }
    }

    /// <summary>
    /// Sort key for RunGroupsByOutput: the output index each group was built on.
    /// </summary>
    internal sealed class GroupKeySelector : FSharpFunc<Tuple<int, ExecutionStep[]>, int>
    {
        internal GroupKeySelector()
        {
        }

        internal static readonly GroupKeySelector Instance = new GroupKeySelector();

        public override int Invoke(Tuple<int, ExecutionStep[]> group)
        {
            return group.Item1;
        }
    }

    /// <summary>
    /// Adds one action's disposal to the session's disposal collection; FinishActionRun uses it for
    /// results that carry a disposal.
    /// </summary>
    internal sealed class DisposalRegistrar : FSharpFunc<ActionDisposal, Unit>
    {
        public RunSessionDisposal Session;

        internal DisposalRegistrar(RunSessionDisposal session)
        {
            Session = session;
        }

        public override Unit Invoke(ActionDisposal disposal)
        {
            Session.Add(disposal);
            return null;
        }
    }

    /// <summary>
    /// Captures an evaluation context so keep/remove matching can be passed as a one-argument
    /// function; each call evaluates the action against that context.
    /// </summary>
    internal sealed class KeepRemoveFieldsFunc : FSharpFunc<KeepRemoveMatchingAction, Field[]>
    {
        public EvaluationContext Context;

        internal KeepRemoveFieldsFunc(EvaluationContext context)
        {
            Context = context;
        }

        public override Field[] Invoke(KeepRemoveMatchingAction action)
        {
            return KeepRemoveMatchingFunctions.EvaluateKeepRemoveMatching(Context, action);
        }
    }

    /// <summary>
    /// Turns a curried two-string formatter into a function that, given the first string, returns a
    /// StringFuncWrapper awaiting the second.
    /// </summary>
    internal sealed class CurriedStringFunc : FSharpFunc<string, FSharpFunc<string, string>>
    {
        public FSharpFunc<string, FSharpFunc<string, string>> Inner;

        internal CurriedStringFunc(FSharpFunc<string, FSharpFunc<string, string>> inner)
        {
            Inner = inner;
        }

        public override FSharpFunc<string, string> Invoke(string text)
        {
            FSharpFunc<string, string> next = Inner.Invoke(text);
            return new StringFuncWrapper(next);
        }
    }

    internal sealed partial class ActionRunWithContext : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        public RunSession2 RunContext;
        public ActionBase Action;
        public EvaluationContext Context;

        internal ActionRunWithContext(RunSession2 runContext, ActionBase action, EvaluationContext context)
        {
            RunContext = runContext;
            Action = action;
            Context = context;
        }
    }

    internal sealed partial class AwaitOptionalErrors : FSharpFunc<Unit, Ply.Ply<FSharpOption<Error[]>>>
    {
        public TaskAwaiter<Error[]> Awaiter;

        internal AwaitOptionalErrors(TaskAwaiter<Error[]> awaiter)
        {
            Awaiter = awaiter;
        }
    }

    internal sealed partial class AwaitVoidContinuation : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
        public TaskAwaiter Awaiter;

        internal AwaitVoidContinuation(TaskAwaiter awaiter)
        {
            Awaiter = awaiter;
        }
    }

    internal sealed partial class AwaitVoidStep : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
        public TaskAwaiter Awaiter;

        internal AwaitVoidStep(TaskAwaiter awaiter)
        {
            Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Forwards an error flag and status text to the session's run status reporting, returning
    /// unit.
    /// </summary>
    internal sealed class LogStatusReporter : OptimizedClosures.FSharpFunc<bool, string, Unit>
    {
        public RunSession2 RunContext;

        internal LogStatusReporter(RunSession2 runContext)
        {
            RunContext = runContext;
        }

        public override Unit Invoke(bool isError, string status)
        {
            RunContext.ReportRunStatus(isError, status);
            return null;
        }
    }

    /// <summary>
    /// Final step of RunGroupsByOutput: marks the session flag when the stop token was cancelled,
    /// then hands over to CancelledFlagReader so the flag's value becomes the result.
    /// </summary>
    internal sealed class CancellationCheckStep : FSharpFunc<Unit, Ply.Ply<bool>>
    {
        public RunSession2 RunContext;

        internal CancellationCheckStep(RunSession2 runContext)
        {
            RunContext = runContext;
        }

        public override Ply.Ply<bool> Invoke(Unit unit)
        {
            // The flag is only ever set to true here, never cleared; an earlier true value
            // survives even if no cancellation is pending now.
            if (RunContext.StopToken.IsCancellationRequested)
            {
                RunContext.IsEnabled = true;
            }
            return Ply.TplPrimitives.combine<bool>(Ply.TplPrimitives.zero, new CancelledFlagReader(RunContext));
        }
    }

    internal sealed partial class OutputWriteStep : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
        public RunSession2 RunContext;
        public ExecutionStep Output;

        internal OutputWriteStep(RunSession2 runContext, ExecutionStep output)
        {
            RunContext = runContext;
            Output = output;
        }
    }

    /// <summary>
    /// Identity function over an optional error; the input option is returned as it is.
    /// </summary>
    internal sealed class IdentityOptionError : FSharpFunc<FSharpOption<Error>, FSharpOption<Error>>
    {
        internal IdentityOptionError()
        {
        }

        internal static readonly IdentityOptionError Instance = new IdentityOptionError();

        public override FSharpOption<Error> Invoke(FSharpOption<Error> error)
        {
            return error;
        }
    }

    /// <summary>
    /// Cleanup for TimedActionRun: a timer that is still running means the run did not finish
    /// normally, so its elapsed time is discarded. A stopped timer keeps its measurement.
    /// </summary>
    internal sealed class StopwatchResetter : FSharpFunc<Unit, Unit>
    {
        public Stopwatch Timer;

        internal StopwatchResetter(Stopwatch timer)
        {
            Timer = timer;
        }

        public override Unit Invoke(Unit unit)
        {
            if (Timer.IsRunning)
            {
                Timer.Reset();
            }
            return null;
        }
    }

    /// <summary>
    /// Starts one action run: notifies start listeners, starts the action's own stopwatch and runs
    /// the timed work. Any exception from the timed run, after its finally cleanup has reset the
    /// timer, is passed to ActionFailureHandler, which produces the error array instead.
    /// </summary>
    internal sealed class ActionRunWithProgress : FSharpFunc<Unit, Ply.Ply<Error[]>>
    {
        public RunSession2 RunContext;
        public ActionBase Action;

        internal ActionRunWithProgress(RunSession2 runContext, ActionBase action)
        {
            RunContext = runContext;
            Action = action;
        }

        public override Ply.Ply<Error[]> Invoke(Unit unit)
        {
            Stopwatch timer = Action.Stopwatch;
            FSharpOption<IProgress<RunActionEventArgs>> progress = RunContext.ActionStartProgress;
            // Start listeners are optional; a session without one skips the report.
            if (progress != null)
            {
                progress.Value.Report(new RunActionEventArgs(Action));
            }
            // The timer starts after the start report, so listener time is not counted in the
            // action's elapsed time.
            timer.Start();
            return Ply.TplPrimitives.tryWith<Error[]>(new TimedActionRun(RunContext, Action, timer), new ActionFailureHandler(RunContext, Action));
        }
    }

    internal sealed partial class LocationCheckStep : FSharpFunc<Unit, Ply.Ply<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>>
    {
        public RunSession2 RunContext;
        public Morph.Engine.Model Model;
        public FSharpList<ModuleLocation> Locations;

        internal LocationCheckStep(RunSession2 runContext, Morph.Engine.Model model, FSharpList<ModuleLocation> locations)
        {
            RunContext = runContext;
            Model = model;
            Locations = locations;
        }
    }

    /// <summary>
    /// Turns a model into a task by calling the session's ValidateModelAsync.
    /// </summary>
    internal sealed class ExecuteModelTask : FSharpFunc<Morph.Engine.Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>>
    {
        public RunSession2 RunContext;

        internal ExecuteModelTask(RunSession2 runContext)
        {
            RunContext = runContext;
        }

        public override Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> Invoke(Morph.Engine.Model model)
        {
            return RunContext.ValidateModelAsync(model);
        }
    }

    internal sealed partial class ActionStepHolder : FSharpFunc<Unit, Ply.Ply<FSharpOption<Error[]>>>
    {
        public RunSession2 RunContext;
        public ActionBase Action;

        internal ActionStepHolder(RunSession2 runContext, ActionBase action)
        {
            RunContext = runContext;
            Action = action;
        }
    }

    internal sealed partial class CheckGroupsStep : FSharpFunc<Unit, Ply.Ply<bool>>
    {
        public RunSession2 RunContext;
        public ActionItem[] Groups;

        internal CheckGroupsStep(RunSession2 runContext, ActionItem[] groups)
        {
            RunContext = runContext;
            Groups = groups;
        }
    }

    /// <summary>
    /// Wraps running one execution step as a plain Task through the session's RunStepAsync.
    /// </summary>
    internal sealed class RunOutputTask : FSharpFunc<Unit, Task>
    {
        public RunSession2 RunContext;
        public ExecutionStep Output;

        internal RunOutputTask(RunSession2 runContext, ExecutionStep output)
        {
            RunContext = runContext;
            Output = output;
        }

        public override Task Invoke(Unit unit)
        {
            return RunContext.RunStepAsync(Output);
        }
    }

    /// <summary>
    /// Forwards a breakpoint action to the session's breakpoint reporting, returning unit.
    /// </summary>
    internal sealed class BreakpointNotifier : FSharpFunc<BreakpointAction, Unit>
    {
        public RunSession2 RunContext;

        internal BreakpointNotifier(RunSession2 runContext)
        {
            RunContext = runContext;
        }

        public override Unit Invoke(BreakpointAction breakpoint)
        {
            RunContext.ReportBreakpoint(breakpoint);
            return null;
        }
    }

    /// <summary>
    /// Reads the session's IsEnabled flag when invoked, so a value set by CancellationCheckStep or
    /// CancellationExceptionFilter is seen.
    /// </summary>
    internal sealed class CancelledFlagReader : FSharpFunc<Unit, Ply.Ply<bool>>
    {
        public RunSession2 RunContext;

        internal CancelledFlagReader(RunSession2 runContext)
        {
            RunContext = runContext;
        }

        public override Ply.Ply<bool> Invoke(Unit unit)
        {
            return new Ply.Ply<bool>(RunContext.IsEnabled);
        }
    }

    internal sealed partial class AwaitOutputValidity : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
        public ExecutionStep Output;
        public TaskAwaiter<bool> Awaiter;

        internal AwaitOutputValidity(ExecutionStep output, TaskAwaiter<bool> awaiter)
        {
            Output = output;
            Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Predicate that is true when a location is structurally equal to the captured model's
    /// location.
    /// </summary>
    internal sealed class SameLocationMatcher : FSharpFunc<ModuleLocation, bool>
    {
        public Morph.Engine.Model Model;

        internal SameLocationMatcher(Morph.Engine.Model model)
        {
            Model = model;
        }

        public override bool Invoke(ModuleLocation location)
        {
            return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<ModuleLocation>(location, Model.Location);
        }
    }

    /// <summary>
    /// Inspects an exception without handling it: an OperationCanceledException or
    /// ForcedCancellationException sets the session's IsEnabled flag to true, and the same
    /// exception is returned in every case.
    /// </summary>
    internal sealed class CancellationExceptionFilter : FSharpFunc<Exception, Exception>
    {
        public RunSession2 RunContext;

        internal CancellationExceptionFilter(RunSession2 runContext)
        {
            RunContext = runContext;
        }

        public override Exception Invoke(Exception exception)
        {
            if (exception is OperationCanceledException || exception is ForcedCancellationException)
            {
                RunContext.IsEnabled = true;
            }
            return exception;
        }
    }

    internal sealed partial class ActionFailureHandler : FSharpFunc<Exception, Ply.Ply<Error[]>>
    {
        public RunSession2 RunContext;
        public ActionBase Action;

        internal ActionFailureHandler(RunSession2 runContext, ActionBase action)
        {
            RunContext = runContext;
            Action = action;
        }
    }

    internal sealed partial class ActionChainStep : FSharpFunc<Unit, Ply.Ply<bool>>
    {
        public FSharpList<ActionBase> Actions;
        public ActionBase Action;
        public RunSession2 RunContext;

        internal ActionChainStep(FSharpList<ActionBase> actions, ActionBase action, RunSession2 runContext)
        {
            Actions = actions;
            Action = action;
            RunContext = runContext;
        }
    }

    /// <summary>
    /// Turns a model into a task by calling the session's ValidateModelAsync.
    /// </summary>
    internal sealed class CheckModelTask : FSharpFunc<Morph.Engine.Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>>
    {
        public RunSession2 RunContext;

        internal CheckModelTask(RunSession2 runContext)
        {
            RunContext = runContext;
        }

        public override Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> Invoke(Morph.Engine.Model model)
        {
            return RunContext.ValidateModelAsync(model);
        }
    }

    internal sealed partial class AwaitErrorsResult : FSharpFunc<Unit, Ply.Ply<FSharpOption<Error[]>>>
    {
        public TaskAwaiter<Error[]> Awaiter;

        internal AwaitErrorsResult(TaskAwaiter<Error[]> awaiter)
        {
            Awaiter = awaiter;
        }
    }

    internal sealed partial class AwaitGroupsStep : FSharpFunc<Unit, Ply.Ply<bool>>
    {
        public RunSession2 RunContext;
        public ActionItem[] Groups;
        public TaskAwaiter Awaiter;

        internal AwaitGroupsStep(RunSession2 runContext, ActionItem[] groups, TaskAwaiter awaiter)
        {
            RunContext = runContext;
            Groups = groups;
            Awaiter = awaiter;
        }
    }

    internal sealed partial class ActionLoopStep : FSharpFunc<Unit, Ply.Ply<bool>>
    {
        public RunSession2 RunContext;
        public FSharpOption<ActionBase> PreviousAction;
        public FSharpList<ActionBase> Actions;
        public ActionBase Action;
        public TaskAwaiter<Unit> Awaiter;

        internal ActionLoopStep(RunSession2 runContext, FSharpOption<ActionBase> previousAction, FSharpList<ActionBase> actions, ActionBase action, TaskAwaiter<Unit> awaiter)
        {
            RunContext = runContext;
            PreviousAction = previousAction;
            Actions = actions;
            Action = action;
            Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Captures an evaluation context so fill-right can be passed as a one-argument function over
    /// FillRightAction.
    /// </summary>
    internal sealed class FillRightFieldsFunc : FSharpFunc<FillRightAction, Field[]>
    {
        public EvaluationContext Context;

        internal FillRightFieldsFunc(EvaluationContext context)
        {
            Context = context;
        }

        public override Field[] Invoke(FillRightAction action)
        {
            return FillHelpers.FillRight(Context, action);
        }
    }

    /// <summary>
    /// Compresses one field under the captured cancellation token; FieldsTransform applies it to
    /// every field in parallel.
    /// </summary>
    internal sealed class FieldCompressor : FSharpFunc<Field, Field>
    {
        public CancellationToken Token;

        internal FieldCompressor(CancellationToken token)
        {
            Token = token;
        }

        public override Field Invoke(Field field)
        {
            return FieldModule.Compress(false, Token, field);
        }
    }

    /// <summary>
    /// Loop condition for ProcessGroupsLoop; each call advances the shared enumerator, so it must
    /// run exactly once per loop pass.
    /// </summary>
    internal sealed class EnumeratorMoveNext : FSharpFunc<Unit, bool>
    {
        public IEnumerator<Tuple<int, ExecutionStep[]>> Enumerator;

        internal EnumeratorMoveNext(IEnumerator<Tuple<int, ExecutionStep[]>> enumerator)
        {
            Enumerator = enumerator;
        }

        public override bool Invoke(Unit unit)
        {
            return Enumerator.MoveNext();
        }
    }

    internal sealed partial class AwaitOptionalErrorsStep : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
        public RunSession2 RunContext;
        public ActionBase Action;
        public TaskAwaiter<FSharpOption<Error[]>> Awaiter;

        internal AwaitOptionalErrorsStep(RunSession2 runContext, ActionBase action, TaskAwaiter<FSharpOption<Error[]>> awaiter)
        {
            RunContext = runContext;
            Action = action;
            Awaiter = awaiter;
        }
    }

    internal sealed partial class TimedRunStep : FSharpFunc<Unit, Ply.Ply<Error[]>>
    {
        public RunSession2 RunContext;
        public ActionBase Action;
        public Stopwatch Timer;

        internal TimedRunStep(RunSession2 runContext, ActionBase action, Stopwatch timer)
        {
            RunContext = runContext;
            Action = action;
            Timer = timer;
        }
    }

    /// <summary>
    /// Chooser that keeps only ActionRef items: a matching item becomes Some, anything else becomes
    /// None.
    /// </summary>
    internal sealed class DataSetCaster : FSharpFunc<ActionItem, FSharpOption<ActionRef>>
    {
        internal DataSetCaster()
        {
        }

        internal static readonly DataSetCaster Instance = new DataSetCaster();

        public override FSharpOption<ActionRef> Invoke(ActionItem item)
        {
            ActionRef actionRef = item as ActionRef;
            if (actionRef != null)
            {
                return FSharpOption<ActionRef>.Some(actionRef);
            }
            // Null is how F# represents None for options.
            return null;
        }
    }

    /// <summary>
    /// Turns a model into a task by calling the session's RunModelAsync.
    /// </summary>
    internal sealed class ProcessModelTask : FSharpFunc<Morph.Engine.Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>>
    {
        public RunSession2 RunContext;

        internal ProcessModelTask(RunSession2 runContext)
        {
            RunContext = runContext;
        }

        public override Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> Invoke(Morph.Engine.Model model)
        {
            return RunContext.RunModelAsync(model);
        }
    }

    internal sealed partial class ActionNotifyStep : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
        public RunSession2 RunContext;
        public ActionBase Action;

        internal ActionNotifyStep(RunSession2 runContext, ActionBase action)
        {
            RunContext = runContext;
            Action = action;
        }
    }

    /// <summary>
    /// First step of producing an action's result: builds an evaluation context from the session's
    /// model, configuration, stop token, extra state and context name, then refuses any action
    /// whose type carries HiddenFeatureAttribute. Only attributes declared on the action's own type
    /// count, because inheritance is not searched. Actions that pass continue in
    /// ActionResultBuilder with the new context.
    /// </summary>
    internal sealed class HiddenActionGuard : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        public RunSession2 RunContext;
        public ActionBase Action;

        internal HiddenActionGuard(RunSession2 runContext, ActionBase action)
        {
            RunContext = runContext;
            Action = action;
        }

        public override Ply.Ply<ActionResult> Invoke(Unit unit)
        {
            EvaluationContext context = new EvaluationContext(RunContext.Model, RunContext.SessionConfig, RunContext.StopToken, RunContext.ExtraState, RunContext.ContextName);
            object[] hiddenAttributes = Action.GetType().GetCustomAttributes(typeof(HiddenFeatureAttribute), false);
            if (hiddenAttributes.Length > 0)
            {
                throw new Exception(StringLookup.LookupString(-1667703592));
            }
            return Ply.TplPrimitives.combine<ActionResult>(Ply.TplPrimitives.zero, new ActionResultBuilder(RunContext, Action, context));
        }
    }

    internal sealed partial class OutputCheckStep : FSharpFunc<Unit, Ply.Ply<bool>>
    {
        public RunSession2 RunContext;
        public ExecutionStep Output;

        internal OutputCheckStep(RunSession2 runContext, ExecutionStep output)
        {
            RunContext = runContext;
            Output = output;
        }
    }

    /// <summary>
    /// Forwards an error flag and status text to the session's run status reporting, returning
    /// unit.
    /// </summary>
    internal sealed class ProgressStatusReporter : OptimizedClosures.FSharpFunc<bool, string, Unit>
    {
        public RunSession2 RunContext;

        internal ProgressStatusReporter(RunSession2 runContext)
        {
            RunContext = runContext;
        }

        public override Unit Invoke(bool isError, string status)
        {
            RunContext.ReportRunStatus(isError, status);
            return null;
        }
    }

    /// <summary>
    /// Grouping key for RunGroupsByOutput: the output index of an execution step.
    /// </summary>
    internal sealed class OutputIndexSelector : FSharpFunc<ExecutionStep, int>
    {
        internal OutputIndexSelector()
        {
        }

        internal static readonly OutputIndexSelector Instance = new OutputIndexSelector();

        public override int Invoke(ExecutionStep step)
        {
            return step.OutputIndex;
        }
    }

    /// <summary>
    /// Body of the group loop: takes the group the enumerator currently points at and runs its
    /// steps with its output index through RunGroup.
    /// </summary>
    internal sealed class GroupRunStep : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
        public RunSession2 RunContext;
        public IEnumerator<Tuple<int, ExecutionStep[]>> Enumerator;

        internal GroupRunStep(RunSession2 runContext, IEnumerator<Tuple<int, ExecutionStep[]>> enumerator)
        {
            RunContext = runContext;
            Enumerator = enumerator;
        }

        public override Ply.Ply<Unit> Invoke(Unit unit)
        {
            Tuple<int, ExecutionStep[]> current = Enumerator.Current;
            return RunGroup(RunContext, current.Item1, current.Item2);
        }
    }

    internal sealed partial class ActionErrorsStep : FSharpFunc<Unit, Ply.Ply<FSharpOption<Error[]>>>
    {
        public RunSession2 RunContext;
        public ActionBase Action;

        internal ActionErrorsStep(RunSession2 runContext, ActionBase action)
        {
            RunContext = runContext;
            Action = action;
        }
    }

    internal sealed partial class TimedActionResultStep : FSharpFunc<Unit, Ply.Ply<Error[]>>
    {
        public RunSession2 RunContext;
        public ActionBase Action;
        public Stopwatch Timer;
        public TaskAwaiter<ActionResult> Awaiter;

        internal TimedActionResultStep(RunSession2 runContext, ActionBase action, Stopwatch timer, TaskAwaiter<ActionResult> awaiter)
        {
            RunContext = runContext;
            Action = action;
            Timer = timer;
            Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Runs DataCheckStep for one action reference and exposes it as a plain Task.
    /// </summary>
    internal sealed class RunDataTask : FSharpFunc<Unit, Task>
    {
        public RunSession2 RunContext;
        public ActionRef Source;

        internal RunDataTask(RunSession2 runContext, ActionRef source)
        {
            RunContext = runContext;
            Source = source;
        }

        public override Task Invoke(Unit unit)
        {
            FSharpFunc<Unit, Ply.Ply<Unit>> step = new DataCheckStep(RunContext, Source);
            // Ply runs the step eagerly and may finish synchronously.
            ValueTask<Unit> task = Ply.TplPrimitives.run<Unit>(step);
            // A step that finished successfully returns the shared completed task, saving an
            // allocation; its unit result carries nothing to keep.
            if (task.IsCompletedSuccessfully)
            {
                return Task.CompletedTask;
            }
            // Pending, faulted or cancelled runs are converted so awaiting the Task sees the same
            // completion or exception.
            return task.AsTask();
        }
    }

    /// <summary>
    /// Turns a model into a task by calling the session's RunModelAsync.
    /// </summary>
    internal sealed class RunTableTask : FSharpFunc<Morph.Engine.Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>>
    {
        public RunSession2 RunContext;

        internal RunTableTask(RunSession2 runContext)
        {
            RunContext = runContext;
        }

        public override Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> Invoke(Morph.Engine.Model model)
        {
            return RunContext.RunModelAsync(model);
        }
    }

    internal sealed partial class ActionSelectionStep : FSharpFunc<Unit, Ply.Ply<bool>>
    {
        public RunSession2 RunContext;
        public FSharpOption<ActionBase> PreviousAction;
        public FSharpList<ActionBase> Actions;

        internal ActionSelectionStep(RunSession2 runContext, FSharpOption<ActionBase> previousAction, FSharpList<ActionBase> actions)
        {
            RunContext = runContext;
            PreviousAction = previousAction;
            Actions = actions;
        }
    }

    /// <summary>
    /// Chooses between passing data through and really running an action. A disabled or skipped
    /// action produces a result without running, using the fields it would otherwise read; an
    /// enabled one optionally reports its description as status and continues with
    /// ActionRunWithContext.
    /// </summary>
    internal sealed class ActionResultBuilder : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        public RunSession2 RunContext;
        public ActionBase Action;
        public EvaluationContext Context;

        internal ActionResultBuilder(RunSession2 runContext, ActionBase action, EvaluationContext context)
        {
            RunContext = runContext;
            Action = action;
            Context = context;
        }

        public override Ply.Ply<ActionResult> Invoke(Unit unit)
        {
            if (Action.IsDisabled || Action.IsSkipped)
            {
                Field[] fields;
                // For a skipped action the fields come from the first input if it has inputs; with
                // no inputs, from the previous action's first output, or empty fields when it
                // starts its table. For example, a skipped action with no inputs placed second in
                // a table reuses the first action's output fields.
                if (Action.InputCount == 0)
                {
                    if (Action.IsFirstInTable)
                    {
                        fields = Array.Empty<Field>();
                    }
                    else
                    {
                        ActionBase previous = ActionNavigator.GetPreviousAction(Action);
                        fields = previous.FirstOutput.Dataset.Fields;
                    }
                }
                else
                {
                    fields = Action.FirstInput.Dataset.Fields;
                }
                // The pass-through result carries no names, no warnings and no disposal, so
                // FinishActionRun registers nothing for it.
                return new Ply.Ply<ActionResult>(new ActionResult(fields, Array.Empty<string>(), Array.Empty<Warning>(), null));
            }
            // Only actions with AutoStatus report their description, always as a non-error status.
            if (Action.AutoStatus)
            {
                RunContext.ReportRunStatus(false, Action.Description);
            }
            return Ply.TplPrimitives.combine<ActionResult>(Ply.TplPrimitives.zero, new ActionRunWithContext(RunContext, Action, Context));
        }
    }
}
