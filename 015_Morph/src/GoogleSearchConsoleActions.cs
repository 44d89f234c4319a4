[global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static partial class GoogleSearchConsoleActions
{
    /// <summary>
    /// Passes the loaded fields through action.NewFields and wraps them in a completed Ply with
    /// empty string and warning arrays and a null last argument, the same shape the other action
    /// runners return.
    /// </summary>
    internal static global::Ply.Ply<global::Morph.Engine.Types.ActionResult> ToActionResult(global::Morph.CSContracts.Actions.ImportGoogleSearchConsoleAction action, global::Morph.FSContracts.Field[] fields)
    {
        return new global::Ply.Ply<global::Morph.Engine.Types.ActionResult>(new global::Morph.Engine.Types.ActionResult(action.NewFields(fields), global::System.Array.Empty<global::System.String>(), global::System.Array.Empty<global::Morph.CSContracts.Errors.Warning>(), null));
    }

    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[]{1, 1})]
    internal static global::System.Threading.Tasks.Task<global::Morph.Engine.Types.ActionResult> RunImportGoogleSearchConsoleAsync(global::Morph.Engine.EvaluationContext ctx, global::Morph.CSContracts.Actions.ImportGoogleSearchConsoleAction action)
    {
        // Wraps ImportGoogleSearchConsoleRunner with Ply's runAsTask, which invokes it and returns
        // its outcome as a Task.
        return global::Ply.TplPrimitives.runAsTask<global::Morph.Engine.Types.ActionResult>(new ImportGoogleSearchConsoleRunner(ctx, action));
    }

    [global::System.Serializable]
    internal sealed partial class ImportGoogleSearchConsoleState : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Engine.Types.ActionResult>>
    {
        /// <summary>
        /// Values gathered by the runner before the import continues: the action, the context's
        /// cancellation token, the module parameters, Action.FirstInput and the connector.
        /// </summary>
        public global::Morph.CSContracts.Actions.ImportGoogleSearchConsoleAction Action;

        public global::System.Threading.CancellationToken Token;

        public global::Morph.CSContracts.Parameters.ParameterCollection Parameters;

        public global::Morph.CSContracts.ModelMetaDataset Metadata;

        public global::Morph.CSContracts.DataConnectors.GoogleSearchConsoleDataConnector Connector;

        /// <summary>
        /// Start and End come from Action.GetDateRange, and by the time this state is built they
        /// satisfy Start &lt;= End.
        /// </summary>
        public global::System.DateTime Start;

        public global::System.DateTime End;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ImportGoogleSearchConsoleState(global::Morph.CSContracts.Actions.ImportGoogleSearchConsoleAction action, global::System.Threading.CancellationToken ct, global::Morph.CSContracts.Parameters.ParameterCollection p, global::Morph.CSContracts.ModelMetaDataset mm, global::Morph.CSContracts.DataConnectors.GoogleSearchConsoleDataConnector c, global::System.DateTime start, global::System.DateTime end)
        {
            this.Action = action;
            this.Token = ct;
            this.Parameters = p;
            this.Metadata = mm;
            this.Connector = c;
            this.Start = start;
            this.End = end;
        }
    }

    /// <summary>
    /// Entry function for the import. Running it reads and checks its inputs synchronously before
    /// handing over to ImportGoogleSearchConsoleState.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ImportGoogleSearchConsoleRunner : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Engine.Types.ActionResult>>
    {
        public global::Morph.Engine.EvaluationContext Context;

        public global::Morph.CSContracts.Actions.ImportGoogleSearchConsoleAction Action;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ImportGoogleSearchConsoleRunner(global::Morph.Engine.EvaluationContext context, global::Morph.CSContracts.Actions.ImportGoogleSearchConsoleAction action)
        {
            this.Context = context;
            this.Action = action;
        }

        public override global::Ply.Ply<global::Morph.Engine.Types.ActionResult> Invoke(global::Microsoft.FSharp.Core.Unit unitVar)
        {
            // Reads everything the import needs up front: the context's cancellation token, the
            // module parameters, the action's first input and the connector required for this
            // action.
            var ct = Context.CancellationToken;
            var p = Action.Module.Parameters;
            var mm = Action.FirstInput;
            var c = Context.RequireConnector<global::Morph.CSContracts.DataConnectors.GoogleSearchConsoleDataConnector>(Action);
            // GetDateRange yields a pair: Item1 is the start of the range and Item2 its end.
            var range = Action.GetDateRange();
            var start = range.Item1;
            var end = range.Item2;
            // DateTime.Compare is positive only when start is later than end. A range whose start
            // is one day after its end throws here, while equal start and end values pass.
            if(global::System.DateTime.Compare(start, end) > 0)
            {
                // Throwing here, before the state object is built, means the import step never
                // receives an inverted range.
                throw new global::System.Exception(global::StringLookup.LookupString(-1667719990));
            }

            // combine runs Ply's zero step first and then the state function, so the import
            // continues in ImportGoogleSearchConsoleState with the values checked above.
            return global::Ply.TplPrimitives.combine<global::Morph.Engine.Types.ActionResult>(global::Ply.TplPrimitives.zero, new ImportGoogleSearchConsoleState(Action, ct, p, mm, c, start, end));
        }
    }

    [global::System.Serializable]
    internal sealed partial class ImportGoogleSearchConsoleFieldsHolder : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Engine.Types.ActionResult>>
    {
        /// <summary>
        /// Action and an awaiter for the field array, the two inputs ToActionResult takes once the
        /// fields are ready.
        /// </summary>
        public global::Morph.CSContracts.Actions.ImportGoogleSearchConsoleAction Action;

        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public global::System.Runtime.CompilerServices.TaskAwaiter<global::Morph.FSContracts.Field[]> Awaiter;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ImportGoogleSearchConsoleFieldsHolder(global::Morph.CSContracts.Actions.ImportGoogleSearchConsoleAction action, global::System.Runtime.CompilerServices.TaskAwaiter<global::Morph.FSContracts.Field[]> awaiter)
        {
            this.Action = action;
            this.Awaiter = awaiter;
        }
    }
}
