[global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static partial class AskAiActions
{
    /// <summary>
    /// Converts an optional token count into a cell: null becomes Cell.Nothing, and a value such as
    /// 42 becomes a Number cell holding 42 as a decimal, so a count the response lacks shows as an
    /// empty cell rather than zero.
    /// </summary>
    internal static global::Morph.FSContracts.Cell NullableIntToCell(global::System.Nullable<int> v)
    {
        if(v == null)
        {
            return global::Morph.FSContracts.Cell.Nothing;
        }
        else
        {
            var x = v.Value;
            return global::Morph.FSContracts.Cell.NewNumber(global::System.Convert.ToDecimal(x));
        }
    }

    /// <summary>
    /// Turns a chat completion response into the action's output fields and wraps the result in an
    /// already-completed Ply, so nothing further is awaited.
    /// </summary>
    internal static global::Ply.Ply<global::Morph.Engine.Types.ActionResult> BuildAskAiResult(global::Morph.CSContracts.Actions.AskAiAction action, global::Morph.DataDrivers.OpenAi.ChatCompletionResponse r)
    {
        // The response text comes from r.FirstOrDefaultResponse and always fills the first field,
        // whether or not usage columns are requested.
        var responseField = action.NewField(global::StringLookup.LookupString(-1667708654), new global::Morph.FSContracts.ConstantColumn(1, global::Morph.FSContracts.Cell.NewText(r.FirstOrDefaultResponse)), null, null, null);
        // The conditional operator evaluates only the chosen branch, so r.Usage is read only when
        // AddColumnsWithUsageInfo is set. In that case the fields come in the order response,
        // completion tokens, prompt tokens; otherwise the array holds the response field alone.
        var fields = action.AddColumnsWithUsageInfo ? (new global::Morph.FSContracts.Field[]{responseField, action.NewField(global::StringLookup.LookupString(-1667708669), new global::Morph.FSContracts.ConstantColumn(1, NullableIntToCell(r.Usage.CompletionTokens)), null, null, null), action.NewField(global::StringLookup.LookupString(-1667708613), new global::Morph.FSContracts.ConstantColumn(1, NullableIntToCell(r.Usage.PromptTokens)), null, null, null)}) : (new global::Morph.FSContracts.Field[]{responseField});
        // The result carries no extra strings or warnings and passes null as its last argument.
        return new global::Ply.Ply<global::Morph.Engine.Types.ActionResult>(new global::Morph.Engine.Types.ActionResult(fields, global::System.Array.Empty<global::System.String>(), global::System.Array.Empty<global::Morph.CSContracts.Errors.Warning>(), null));
    }

    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[]{1, 1})]
    internal static global::System.Threading.Tasks.Task<global::Morph.Engine.Types.ActionResult> RunAskAiAsync(global::Morph.Engine.EvaluationContext ctx, global::Morph.CSContracts.Actions.AskAiAction action)
    {
        // Hands the evaluation thunk to Ply's runAsTask, which invokes it and exposes its Ply
        // result as a Task for the caller.
        return global::Ply.TplPrimitives.runAsTask<global::Morph.Engine.Types.ActionResult>(new AskAiEvaluationThunk(ctx, action));
    }

    /// <summary>
    /// Function object capturing everything one chat request needs; invoking it with unit starts
    /// the request.
    /// </summary>
    [global::System.Serializable]
    internal sealed class AskAiChatThunk : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Engine.Types.ActionResult>>
    {
        public global::Morph.CSContracts.Actions.AskAiAction Action;

        public global::System.Threading.CancellationToken Token;

        public string Prompt;

        public string Instructions;

        public string[] Documents;

        /// <summary>
        /// OpenAI driver used for the request, hidden from debugger variable views.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public global::Morph.DataDrivers.OpenAi.OpenAiLlmDriver Driver;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal AskAiChatThunk(global::Morph.CSContracts.Actions.AskAiAction action, global::System.Threading.CancellationToken token, string prompt, string instructions, string[] documents, global::Morph.DataDrivers.OpenAi.OpenAiLlmDriver driver)
        {
            this.Action = action;
            this.Token = token;
            this.Prompt = prompt;
            this.Instructions = instructions;
            this.Documents = documents;
            this.Driver = driver;
        }

        /// <summary>
        /// Ignores its unit argument and forwards the captured values to RequestChatCompletion in
        /// the order they were captured.
        /// </summary>
        public override global::Ply.Ply<global::Morph.Engine.Types.ActionResult> Invoke(global::Microsoft.FSharp.Core.Unit unitVar)
        {
            return AskAiActions.RequestChatCompletion(Action, Token, Prompt, Instructions, Documents, Driver);
        }
    }

    [global::System.Serializable]
    internal sealed partial class AskAiEvaluationThunk : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Engine.Types.ActionResult>>
    {
        /// <summary>
        /// Context and action captured by RunAskAiAsync for the deferred evaluation run through
        /// runAsTask.
        /// </summary>
        public global::Morph.Engine.EvaluationContext Context;

        public global::Morph.CSContracts.Actions.AskAiAction Action;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal AskAiEvaluationThunk(global::Morph.Engine.EvaluationContext context, global::Morph.CSContracts.Actions.AskAiAction action)
        {
            this.Context = context;
            this.Action = action;
        }
    }

    [global::System.Serializable]
    internal sealed partial class OpenAiDriverCallback : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>
    {
        /// <summary>
        /// Driver captured by a unit-to-unit callback and hidden from debugger views.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public global::Morph.DataDrivers.OpenAi.OpenAiLlmDriver Driver;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal OpenAiDriverCallback(global::Morph.DataDrivers.OpenAi.OpenAiLlmDriver driver)
        {
            this.Driver = driver;
        }
    }

    [global::System.Serializable]
    internal sealed partial class AskAiResponseContinuation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Morph.Engine.Types.ActionResult>>
    {
        /// <summary>
        /// Action and pending chat response awaiter, the same two inputs BuildAskAiResult combines
        /// into an ActionResult.
        /// </summary>
        public global::Morph.CSContracts.Actions.AskAiAction Action;

        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public global::System.Runtime.CompilerServices.TaskAwaiter<global::Morph.DataDrivers.OpenAi.ChatCompletionResponse> Awaiter;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal AskAiResponseContinuation(global::Morph.CSContracts.Actions.AskAiAction action, global::System.Runtime.CompilerServices.TaskAwaiter<global::Morph.DataDrivers.OpenAi.ChatCompletionResponse> awaiter)
        {
            this.Action = action;
            this.Awaiter = awaiter;
        }
    }
}
