using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Triggers.PollerHost;

namespace Morph.Server.FSLogic.Triggers.Executors.FakePoller
{
    /// <summary>
    /// The test poller: it reads nothing. A run detects its precondition text as a change when that is checked, and no
    /// change otherwise.
    /// </summary>
    public sealed class FakePollerExecutor : PollerExecutorBase<FakePollerConfiguration>
    {
        public FakePollerExecutor(PollerExecutorContext executionContext, FakePollerConfiguration configuration)
            : base(executionContext, configuration)
        {
        }

        public override Task<TriggerExecutionResult> ExecuteAsync(FSharpOption<DataConnectorBase> connector, FakePollerConfiguration config,
            CancellationToken cancellationToken)
        {
            var precondition = config.Filter.PreconditionString1;
            return Task.FromResult(precondition.IsChecked && precondition.RawValue != null
                ? TriggerExecutionResult.NewChangesDetected(FSharpOption<string[]>.Some(new[] { precondition.RawValue.Value }))
                : TriggerExecutionResult.NoChangesDetected);
        }
    }
}
