using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Triggers.ListenerHost;

namespace Morph.Server.FSLogic.Triggers.Executors.FakeListener
{
    /// <summary>
    /// The test listener: it watches nothing. Once registered it reports Ready and, after its delay before firing, one
    /// execution whose change is its precondition text when that is checked.
    /// </summary>
    public sealed class FakeListenerExecutor : IListenerExecutor
    {
        private readonly ListenerExecutorContext executionContext;
        private readonly FakeListenerConfiguration configuration;
        private ListeningSession session;

        public FakeListenerExecutor(ListenerExecutorContext executionContext, FakeListenerConfiguration configuration)
        {
            this.executionContext = executionContext;
            this.configuration = configuration;
        }

        public async ValueTask RegisterAsync(ListenerRunExecuteContext context)
        {
            this.session = new ListeningSession(context.ExecutionId);
            await this.executionContext.StatusNotifier.Report(HostedExecutorMessage.Ready).ConfigureAwait(false);
            var precondition = this.configuration.Filter.PreconditionString1;
            if (precondition.IsChecked && precondition.RawValue != null)
            {
                _ = this.FireAfterDelayAsync(this.session, precondition.RawValue.Value);
            }
        }

        private async Task FireAfterDelayAsync(ListeningSession current, string change)
        {
            try
            {
                await Task.Delay(this.configuration.DelayBeforeFiring.ToTimespan(), current.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            await this.executionContext.StatusNotifier.Report(HostedExecutorMessage.NewExecuted(current.ExecutionId,
                TriggerExecutionResult.NewChangesDetected(FSharpOption<string[]>.Some(new[] { change })))).ConfigureAwait(false);
        }

        public async ValueTask UnregisterAsync()
        {
            this.session?.Dispose();
            await this.executionContext.StatusNotifier.Report(HostedExecutorMessage.Destroyed).ConfigureAwait(false);
        }

        public ValueTask ReconfigureAsync(ListenerConfiguration item) =>
            new ValueTask(this.executionContext.StatusNotifier.Report(HostedExecutorMessage.NewConfigurationChanged(item.DocumentVersion)));
    }
}
