[global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static partial class SharePointActions
{
    /// <summary>
    /// Imports a SharePoint list synchronously. It builds driver options from the action and the
    /// model's parameters, loads the dataset through a SharePointListDriver on the required
    /// connector, and blocks until the fields arrive.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[]{1, 1})]
    internal static global::Morph.FSContracts.Field[] ImportSharePointListFields(global::Morph.Engine.EvaluationContext ctx, global::Morph.CSContracts.Actions.ImportSharePointListAction action)
    {
        // Parameters are taken from ctx.Model and go into the driver options together with the
        // action.
        var r = ctx.Model.Parameters;
        // Obtains the SharePoint connector for this action from the context; the driver below is
        // built on it.
        var c = ctx.RequireConnector<global::Morph.CSContracts.DataConnectors.SharePointDataConnector>(action);
        var opt = new global::Morph.DataDrivers.SharePoint.SharePointHelpers.SharePointListImportDriverOptions(action, r);
        var driver = new global::Morph.DataDrivers.SharePoint.SharePointListDriver(c);
        // AwaitTask wraps the Task returned by LoadDatasetAsync, which already received the
        // context token, in an Async so RunSynchronously can wait on it. A failed load surfaces as
        // an exception from that call on the calling thread.
        var load = global::Microsoft.FSharp.Control.FSharpAsync.AwaitTask<global::Morph.FSContracts.Field[]>(driver.LoadDatasetAsync(opt, ctx.CancellationToken));
        // A timeout of -1 means the wait never times out, so only the context token in ctx.CancellationToken can
        // end a slow load early. Whatever the driver returns is passed through action.NewFields
        // before it is handed back.
        return action.NewFields(global::Microsoft.FSharp.Control.FSharpAsync.RunSynchronously<global::Morph.FSContracts.Field[]>(load, global::Microsoft.FSharp.Core.FSharpOption<int>.Some(-1), global::Microsoft.FSharp.Core.FSharpOption<global::System.Threading.CancellationToken>.Some(ctx.CancellationToken)));
    }

    /// <summary>
    /// Converts a finished command into a completed Ply. The dataset's fields become the result
    /// fields, and r.Warnings fills the second argument, the slot the other builders leave as an
    /// empty string array. The Warning array stays empty.
    /// </summary>
    internal static global::Ply.Ply<global::Morph.Engine.Types.ActionResult> CommandResultToPly(global::Morph.DataDrivers.Integrators.CommandResult r)
    {
        var warnings = r.Warnings;
        return new global::Ply.Ply<global::Morph.Engine.Types.ActionResult>(new global::Morph.Engine.Types.ActionResult(r.Dataset.Fields, warnings, global::System.Array.Empty<global::Morph.CSContracts.Errors.Warning>(), null));
    }

    /// <summary>
    /// Starts SharePointListCommandThunk through Ply's runAsTask, which invokes it and returns its
    /// result as a Task.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[]{1, 1})]
    internal static global::System.Threading.Tasks.Task<global::Morph.Engine.Types.ActionResult> RunSharePointListCommandAsync(global::Morph.Engine.EvaluationContext ctx, global::Morph.CSContracts.Actions.SharePointListCommandAction action)
    {
        return global::Ply.TplPrimitives.runAsTask<global::Morph.Engine.Types.ActionResult>(new SharePointListCommandThunk(ctx, action));
    }

    /// <summary>
    /// Builds the same ActionResult as CommandResultToPly from the command's fields and warnings;
    /// the two have identical bodies.
    /// </summary>
    internal static global::Ply.Ply<global::Morph.Engine.Types.ActionResult> CommandResultToPlyAlt(global::Morph.DataDrivers.Integrators.CommandResult r)
    {
        var warnings = r.Warnings;
        return new global::Ply.Ply<global::Morph.Engine.Types.ActionResult>(new global::Morph.Engine.Types.ActionResult(r.Dataset.Fields, warnings, global::System.Array.Empty<global::Morph.CSContracts.Errors.Warning>(), null));
    }

    /// <summary>
    /// Starts ExportSharePointListThunk through runAsTask in the same way as the list command
    /// runner.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[]{1, 1})]
    internal static global::System.Threading.Tasks.Task<global::Morph.Engine.Types.ActionResult> RunExportSharePointListAsync(global::Morph.Engine.EvaluationContext ctx, global::Morph.CSContracts.Actions.ExportSharePointListAction action)
    {
        return global::Ply.TplPrimitives.runAsTask<global::Morph.Engine.Types.ActionResult>(new ExportSharePointListThunk(ctx, action));
    }

    [global::System.Serializable]
    internal sealed partial class SharePointCommandAwaiter : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Engine.Types.ActionResult>>
    {
        /// <summary>
        /// Awaiter for a pending CommandResult, the value that CommandResultToPly and
        /// CommandResultToPlyAlt turn into an ActionResult. It is hidden from debugger views.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public global::System.Runtime.CompilerServices.TaskAwaiter<global::Morph.DataDrivers.Integrators.CommandResult> Awaiter;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal SharePointCommandAwaiter(global::System.Runtime.CompilerServices.TaskAwaiter<global::Morph.DataDrivers.Integrators.CommandResult> awaiter)
        {
            this.Awaiter = awaiter;
        }
    }

    [global::System.Serializable]
    internal sealed partial class ExportSharePointListThunk : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Engine.Types.ActionResult>>
    {
        /// <summary>
        /// Context and export action captured by RunExportSharePointListAsync for the deferred run.
        /// </summary>
        public global::Morph.Engine.EvaluationContext Context;

        public global::Morph.CSContracts.Actions.ExportSharePointListAction Action;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ExportSharePointListThunk(global::Morph.Engine.EvaluationContext context, global::Morph.CSContracts.Actions.ExportSharePointListAction action)
        {
            this.Context = context;
            this.Action = action;
        }
    }

    [global::System.Serializable]
    internal sealed partial class SharePointListCommandThunk : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Engine.Types.ActionResult>>
    {
        /// <summary>
        /// Context and command action captured by RunSharePointListCommandAsync for the deferred
        /// run.
        /// </summary>
        public global::Morph.Engine.EvaluationContext Context;

        public global::Morph.CSContracts.Actions.SharePointListCommandAction Action;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal SharePointListCommandThunk(global::Morph.Engine.EvaluationContext context, global::Morph.CSContracts.Actions.SharePointListCommandAction action)
        {
            this.Context = context;
            this.Action = action;
        }
    }

    [global::System.Serializable]
    internal sealed partial class SharePointCommandAwaiterHolder : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Engine.Types.ActionResult>>
    {
        /// <summary>
        /// Holds a CommandResult awaiter just like SharePointCommandAwaiter, as a separate function
        /// object.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public global::System.Runtime.CompilerServices.TaskAwaiter<global::Morph.DataDrivers.Integrators.CommandResult> Awaiter;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal SharePointCommandAwaiterHolder(global::System.Runtime.CompilerServices.TaskAwaiter<global::Morph.DataDrivers.Integrators.CommandResult> awaiter)
        {
            this.Awaiter = awaiter;
        }
    }
}
