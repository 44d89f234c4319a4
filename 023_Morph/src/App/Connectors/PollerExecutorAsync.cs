/*
 * Runs one poller execution with the session's cancellation token and reports its outcome through
 * the executor: the result on success, a ready message when the session was cancelled, or a
 * failure result otherwise.
 */
using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Triggers.PollerHost;

namespace App.Connectors
{
    internal static class PollerExecutorAsync
    {
        internal static async Task RunPollerExecutionAsync<TConfiguration>(PollerExecutorBase<TConfiguration> @this, PollerRunExecuteContext context, ExecutionSession session, TConfiguration config, FSharpOption<DataConnectorBase> connector) where TConfiguration : PollerConfiguration
        {
            try
            {
                var triggerExecutionResult = await @this.ExecuteAsync(connector, config, session._cts.Token).ConfigureAwait(false);
                await @this.Report(HostedExecutorMessage.NewExecuted(context.ExecutionId, triggerExecutionResult)).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (session._cts.Token.IsCancellationRequested)
            {
                // Cancellation by the session's own token is not a failure, so only readiness is
                // reported; a cancellation from any other token falls to the general catch.
                await @this.Report(HostedExecutorMessage.Ready).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                // Other exceptions are reported as a failed result under the same execution id.
                await @this.Report(HostedExecutorMessage.NewExecuted(context.ExecutionId, TriggerExecutionResult.NewExecutionFailed(exception))).ConfigureAwait(false);
            }
        }
    }
}
