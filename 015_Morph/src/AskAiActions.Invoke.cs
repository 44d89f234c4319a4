// The Invoke bodies of the closures declared in AskAiActions.cs.
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.OpenAi;
using Morph.Engine.Types;

internal static partial class AskAiActions
{
    /// <summary>
    /// Sends the chat completion request (instructions as the system prompt, the prompt as the user
    /// text, the documents as attachments) and builds the result from the response.
    /// </summary>
    internal static Ply.Ply<ActionResult> RequestChatCompletion(AskAiAction action, CancellationToken token, string prompt, string instructions, string[] documents, OpenAiLlmDriver driver)
    {
        TaskAwaiter<ChatCompletionResponse> awaiter = driver.CreateCompletion(instructions, prompt, action.MaximumLengthTokens, documents, token).GetAwaiter();
        return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<ChatCompletionResponse>, ChatCompletionResponse>(ref awaiter, new AskAiResponseContinuation(action, awaiter));
    }

    partial class AskAiEvaluationThunk
    {
        /// <summary>
        /// Resolves both prompts against the module's parameters and the attachment paths against the
        /// project and first input, then runs the request in the driver's use block.
        /// </summary>
        public override Ply.Ply<ActionResult> Invoke(Unit unitVar)
        {
            OpenAiDataConnectorBase connector = Context.RequireConnector<OpenAiDataConnectorBase>(Action);
            var parameters = Action.Module.Parameters;
            string prompt = parameters.InsertInText(Action.UserPromptText);
            string instructions = parameters.InsertInText(Action.SystemPromptText);
            string[] documents = Action.AttachmentNames.Select(path => path.GetAbsolutePathValue(Action.Project, parameters, Action.FirstInput)).ToArray();
            OpenAiLlmDriver driver = new OpenAiLlmDriver(connector);
            return Ply.TplPrimitives.tryFinally<ActionResult>(
                new AskAiChatThunk(Action, Context.CancellationToken, prompt, instructions, documents, driver),
                new OpenAiDriverCallback(driver));
        }
    }

    partial class OpenAiDriverCallback
    {
        /// <summary>
        /// The finally part of the driver's use block: disposes the driver when there is one.
        /// </summary>
        public override Unit Invoke(Unit unitVar)
        {
            if (Driver != null)
                Driver.Dispose();
            return null;
        }
    }

    partial class AskAiResponseContinuation
    {
        public override Ply.Ply<ActionResult> Invoke(Unit unitVar)
        {
            return BuildAskAiResult(Action, Awaiter.GetResult());
        }
    }
}
