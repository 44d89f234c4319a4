/*
 * Holds the per-run state: progress sinks, model, config, a shared warning counter and the stop
 * token. It exposes entry points that wrap ActionRunner steps in tasks through TplPrimitives.
 * RunModelWithToken and RunActionWithToken store the token, turn the model or a single action into
 * ActionItems and hand them to RunBatchAsync. The remaining helpers report status and breakpoints,
 * apply warning policy, store output datasets with cancellation and size checks, and turn failed
 * inputs into errors.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Morph.Engine;
using Morph.Engine.Licensing.Types;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;

[Serializable]
internal sealed partial class RunSession2
{
    /// <summary>
    /// Upper bound on dataset.Length accepted by SetOutputDataset; a longer dataset fails with a
    /// formatted message and is not stored.
    /// </summary>
    private const int MaxDatasetLength = 536870897;

    internal IProgress<RunProjectStatusEventArgs> StatusProgress;
    internal FSharpOption<IProgress<BreakpointEventArgs>> BreakpointProgress;
    internal FSharpOption<IProgress<RunActionEventArgs>> ActionStartProgress;
    internal FSharpOption<IProgress<RunActionEventArgs>> ActionEventProgress;
    internal FSharpOption<IProgress<RunActionCompletedEventArgs>> CompletedProgress;
    internal Model Model;
    internal LicenseFeatures ExtraState;
    internal DatasetCacheMode CacheMode;
    internal RunSessionConfig SessionConfig;
    /// <summary>
    /// Shared across concurrently running actions, so HandleWarnings updates it only under a lock;
    /// completion events report its running total.
    /// </summary>
    internal FSharpRef<int> WarningCounter;
    /// <summary>
    /// Assigned by the token-taking entry points before the batch starts, then read by
    /// SetOutputDataset and the throttled runner.
    /// </summary>
    internal CancellationToken StopToken;
    internal int PendingCount;
    internal bool IsEnabled;
    internal string ContextName;

    internal Task<bool> RunActionAsync(ActionBase action)
    {
        return TplPrimitives.runAsTask<bool>(new ActionRunner.ActionCheckStep(this, action));
    }

    internal Task<bool> RunModelWithToken(CancellationToken token)
    {
        // The token is stored first so every step created for this batch observes it.
        StopToken = token;
        return RunBatchAsync(ActionGraphBuilder.ConvertModelNodes(Model));
    }

    internal Task<bool> RunActionWithToken(ActionBase action, CancellationToken token)
    {
        StopToken = token;
        return RunBatchAsync(ActionGraphBuilder.ConvertActionNodes(action));
    }

    internal void SetContextName(string name)
    {
        ContextName = name;
    }

    internal T ThrowLicenseError<T>(string message)
    {
        throw new LicenseException(message);
    }

    internal void ReportRunStatus(bool showNotification, string message)
    {
        RunProjectStatusEventArgs args = new RunProjectStatusEventArgs(message);
        // A notification is requested only for client tag 1 and only when the caller asks;
        // otherwise it is forced to false.
        args.ShowNotification = SessionConfig.Client.Tag == 1 && showNotification;
        StatusProgress.Report(args);
    }

    internal void ReportBreakpoint(BreakpointAction action)
    {
        BreakpointEventArgs args = new BreakpointEventArgs(action);
        // Breakpoints are reported only for client tag 0 and only when a sink was supplied (None
        // is represented as null).
        if (SessionConfig.Client.Tag == 0 && BreakpointProgress != null)
        {
            BreakpointProgress.Value.Report(args);
        }
    }

    internal Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> ValidateModelAsync(Model model)
    {
        return TplPrimitives.runAsTask<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>(new ActionRunner.ModelLocationCheck(this, model));
    }

    internal Field[] GetFieldsOr<T>(FSharpFunc<T, Field[]> getFields, T action) where T : ActionBase
    {
        Tuple<Dataset, Field[], int> properties = action.Properties;
        Field[] fields = properties.Item2;
        // getFields is consulted only when the action already has fields and a positive third
        // property; for example, 3 fields with a count of 0 return the stored fields unchanged.
        if (fields.Length > 0 && properties.Item3 > 0)
        {
            return getFields.Invoke(action);
        }
        return fields;
    }

    internal Task<ActionResult> ExecuteActionAsync(ActionBase action)
    {
        return TplPrimitives.runAsTask<ActionResult>(new ActionRunner.HiddenActionGuard(this, action));
    }

    internal void HandleWarnings(ActionBase action, ActionResult result)
    {
        switch (action.WarningMode)
        {
            case WarningMode.Show:
            case WarningMode.Fail:
                // Show and Fail both collect warnings; an empty result leaves the counter and
                // RunWarnings untouched.
                Warning[] warnings = result.CollectAllWarnings(Location.Of(action), ContextName);
                if (ArrayModule.IsEmpty(warnings))
                {
                    return;
                }
                lock (WarningCounter)
                {
                    WarningCounter.contents += warnings.Length;
                }
                if (action.WarningMode == WarningMode.Fail)
                {
                    // In Fail mode all warnings are counted first, then the first message aborts
                    // the action and RunWarnings is not set.
                    throw new Exception(warnings[0].Message);
                }
                action.RunWarnings = warnings;
                return;
            case WarningMode.Suppress:
                return;
            default:
                Helper.systemfail<Unit>(StringLookup.LookupString(-1667727780));
                return;
        }
    }

    internal void SetOutputDataset(ActionBase action, Dataset dataset)
    {
        // Cancellation is checked before any output is stored; a CancellationMode tag other than 0
        // gives a standard OperationCanceledException, and tag 0 gives
        // ForcedCancellationException.
        if (StopToken.IsCancellationRequested)
        {
            if (SessionConfig.CancellationMode.Tag != 0)
            {
                throw new OperationCanceledException(StopToken);
            }
            throw new ForcedCancellationException(StringLookup.LookupString(-1667727751));
        }
        if (dataset.Length > MaxDatasetLength)
        {
            PrintfModule.PrintFormatToStringThenFail<FSharpFunc<int, Unit>, Unit>(
                new PrintfFormat<FSharpFunc<int, Unit>, Unit, string, Unit, int>(StringLookup.LookupString(-1667727462)))
                .Invoke(MaxDatasetLength);
            return;
        }
        (action.Output[0]).Dataset = dataset;
        if (CompletedProgress != null)
        {
            CompletedProgress.Value.Report(new RunActionCompletedEventArgs(action, WarningCounter.contents));
        }
    }

    internal Task<Error[]> CollectErrorsAsync(ActionBase action)
    {
        return TplPrimitives.runAsTask<Error[]>(new ActionRunner.ActionRunWithProgress(this, action));
    }

    internal FSharpOption<Error> CheckInputErrors(ActionBase action)
    {
        if (action == null)
        {
            // A missing input action counts as no error.
            return null;
        }
        if (action.RunErrors != null)
        {
            // Any recorded run errors on the input action, even an empty array, mark this action's
            // input as failed.
            return FSharpOption<Error>.Some(new FailedInputError());
        }
        return null;
    }

    internal FSharpOption<Error> CheckMetaDataset(ActionBase action, ModelMetaDataset metaDataset)
    {
        if (metaDataset == null)
        {
            // A null meta dataset yields an error located at the consuming action; otherwise the
            // producing action's errors decide.
            return FSharpOption<Error>.Some(new Error(StringLookup.LookupString(-1667727404), Location.Of(action)));
        }
        return CheckInputErrors(metaDataset.Action);
    }

    internal Task<Unit> ExecuteStepAsync(ActionBase action)
    {
        return TplPrimitives.runAsTask<Unit>(new ActionRunner.ActionRunStep(this, action));
    }

    internal Task<Unit> FinishActionAsync(ActionBase action)
    {
        return TplPrimitives.runAsTask<Unit>(new ActionRunner.ActionNotifyStep(this, action));
    }

    internal Task<bool> RunActionsAsync(FSharpOption<ActionBase> selected, FSharpList<ActionBase> actions)
    {
        return TplPrimitives.runAsTask<bool>(new ActionRunner.ActionSelectionStep(this, selected, actions));
    }

    internal Task RunAllThrottledAsync(ActionItem[] items)
    {
        // Choose keeps only the items DataSetCaster maps to an ActionRef; the other items are
        // dropped.
        ActionRef[] refs = ArrayModule.Choose<ActionItem, ActionRef>(ActionRunner.DataSetCaster.Instance, items);
        FSharpFunc<Unit, Task>[] starters = new FSharpFunc<Unit, Task>[refs.Length];
        for (int i = 0; i < starters.Length; i++)
        {
            // Starters are deferred functions, so WhenAllThrottled decides when each one begins
            // and can stop launching once StopToken is cancelled.
            starters[i] = new ActionRunner.RunDataTask(this, refs[i]);
        }
        return TaskHelper.WhenAllThrottled(StopToken, starters);
    }

    internal Task RunStepAsync(ExecutionStep step)
    {
        ValueTask<Unit> run = TplPrimitives.run<Unit>(new ActionRunner.OutputWriteStep(this, step));
        // A step that finishes synchronously returns the cached completed task; pending or faulted
        // runs are converted with AsTask so their outcome propagates.
        if (run.IsCompletedSuccessfully)
        {
            return Task.CompletedTask;
        }
        return run.AsTask();
    }

    internal Task<bool> RunBatchAsync(ActionItem[] items)
    {
        return TplPrimitives.runAsTask<bool>(new ActionRunner.CheckGroupsStep(this, items));
    }
}
