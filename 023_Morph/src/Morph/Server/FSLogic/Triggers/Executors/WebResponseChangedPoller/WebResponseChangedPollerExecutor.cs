/*
 * Applies an edited configuration to a running web-response poller. The cached client is dropped
 * if the URL mode, connector name or request path changed, the trigger strategy is rebuilt from
 * the new filter, and the poller's stored state is then forgotten.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.FSharp.Core;

using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Triggers.PollerHost;


namespace Morph.Server.FSLogic.Triggers.Executors.WebResponseChangedPoller
{
    public sealed partial class WebResponseChangedPollerExecutor
                :
        IPollerExecutor
    {
        #region PropertyChange handling

        internal async ValueTask ApplyConfiguration(WebResponseChangedPollerConfiguration prevConfig, WebResponseChangedPollerConfiguration newConfig)
        {
            // F# generic equality compares these values by structure, not by reference.
            var anyUrlModeDifferences =
                !newConfig.urlMode.Equals(prevConfig.urlMode, LanguagePrimitives.GenericEqualityComparer);

            var anyConnectorDifferences =
                !LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(newConfig.connectorName, prevConfig.connectorName);

            var webRequestPathDifferences =
                !String.Equals(newConfig.requestPath, prevConfig.requestPath);

            if (anyConnectorDifferences || anyUrlModeDifferences || webRequestPathDifferences)
            {
                this.clearCachedClient();
            }

            this.strategy = StrategyBuilder.build(newConfig.filter.triggerCondition);

            // Runs on every call, so even a filter-only change discards state saved under the old
            // settings.
            await executionContext.DataStoreClient.ForgetAsync(CancellationToken.None);
        }

        #endregion
    }
}
