// The constructor of RunSession2 (the run state of one model, kept by RunSession as AuxiliaryData),
// the copy a called or looped module runs in, and RunModelAsync, which the loop runners call.
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.Engine;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts;

internal sealed partial class RunSession2
{
    internal RunSession2(Model model, LicenseFeatures features, RunSessionConfig config, IProgress<RunProjectStatusEventArgs> statusProgress, FSharpOption<IProgress<BreakpointEventArgs>> breakpointProgress, FSharpOption<IProgress<RunActionEventArgs>> actionStartProgress, FSharpOption<IProgress<RunActionEventArgs>> actionEventProgress, FSharpOption<IProgress<RunActionCompletedEventArgs>> completedProgress, FSharpRef<int> warningCounter, CancellationToken stopToken, string contextName)
    {
        Model = model;
        ExtraState = features;
        SessionConfig = config;
        CacheMode = config.CacheSetting;
        StatusProgress = statusProgress;
        BreakpointProgress = breakpointProgress;
        ActionStartProgress = actionStartProgress;
        ActionEventProgress = actionEventProgress;
        CompletedProgress = completedProgress;
        WarningCounter = warningCounter;
        StopToken = stopToken;
        ContextName = contextName;
        PendingCount = 0;
        IsEnabled = false;
    }

    /// <summary>
    /// The session a called or looped module runs in: everything but the model is shared with
    /// this one, the warning count too; its cancelled flag starts clear.
    /// </summary>
    internal RunSession2 ForModel(Model model)
    {
        return new RunSession2(model, ExtraState, SessionConfig, StatusProgress, BreakpointProgress, ActionStartProgress, ActionEventProgress, CompletedProgress, WarningCounter, StopToken, ContextName);
    }

    /// <summary>
    /// Runs a module whose caller chain is this session's model and its callers (no recursion
    /// check: that is ValidateModelAsync's).
    /// </summary>
    internal Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> RunModelAsync(Model model)
    {
        FSharpList<Morph.CSContracts.Locations.ModuleLocation> locations = FSharpList<Morph.CSContracts.Locations.ModuleLocation>.Cons(Model.Location, Model.CallerLocations);
        return Ply.TplPrimitives.runAsTask<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>(new ActionRunner.LocationCheckStep(this, model, locations));
    }
}
