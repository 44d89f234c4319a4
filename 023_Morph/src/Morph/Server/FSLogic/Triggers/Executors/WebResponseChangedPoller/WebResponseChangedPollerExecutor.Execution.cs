using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Triggers.PollerHost;

namespace Morph.Server.FSLogic.Triggers.Executors.WebResponseChangedPoller
{
    /// <summary>
    /// Requests the configured address at each run (a full URL, or a path on the web connector's base URL with its
    /// headers) and lets the strategy of the trigger condition tell from the response and the value kept from the
    /// last run whether to fire; the value the strategy keeps goes to the data store. A request that gets no response
    /// (a network failure or a timeout) is evaluated as no response.
    /// </summary>
    public sealed partial class WebResponseChangedPollerExecutor : PollerExecutorBase<WebResponseChangedPollerConfiguration>
    {
        internal WebResponseChangedStrategy strategy;
        private HttpClient cachedClient;

        public WebResponseChangedPollerExecutor(PollerExecutorContext executionContext, WebResponseChangedPollerConfiguration configuration)
            : base(executionContext, configuration)
        {
            this.strategy = StrategyBuilder.build(configuration.Filter.TriggerCondition);
        }

        internal void clearCachedClient()
        {
            this.cachedClient?.Dispose();
            this.cachedClient = null;
        }

        protected override async ValueTask ApplyReconfigurationAsync(WebResponseChangedPollerConfiguration previous, WebResponseChangedPollerConfiguration updated) =>
            await this.ApplyConfiguration(previous, updated).ConfigureAwait(false);

        public override async Task<TriggerExecutionResult> ExecuteAsync(FSharpOption<DataConnectorBase> connector, WebResponseChangedPollerConfiguration config,
            CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage(new HttpMethod(EnumUtil.GetEnumDescription(config.RequestMethod)), config.RequestPath);
            if (config.UrlMode.IsConnector)
            {
                if (connector == null || connector.Value is not WebLocationDataConnector web)
                {
                    throw new InvalidOperationException("The web connector " + config.ConnectorName?.Value?.AsString() + " was not found");
                }

                request.RequestUri = new Uri(web.BaseUrl.TrimEnd('/') + "/" + config.RequestPath.TrimStart('/'));
                foreach (var header in web.Headers)
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            if (config.RequestBody != null)
            {
                request.Content = new StringContent(config.RequestBody.Value, Encoding.UTF8);
            }

            var client = this.cachedClient ??= new HttpClient();
            HttpResponseMessage response = null;
            try
            {
                response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException)
            {
            }
            catch (Exception ex) when (Helpers.isHttpTimeout(ex))
            {
            }

            using (response)
            {
                var dataStore = this.executionContext.DataStoreClient;
                var last = await dataStore.GetRawStringDataAsync(cancellationToken).ConfigureAwait(false);
                var evaluation = await this.strategy.EvaluateAsync(last, response, cancellationToken).ConfigureAwait(false);
                switch (evaluation)
                {
                    case EvaluationResult.FireAndSave fire:
                        await dataStore.SetRawStringDataAsync(fire.newValue, cancellationToken).ConfigureAwait(false);
                        return TriggerExecutionResult.NewChangesDetected(FSharpOption<string[]>.None);
                    case EvaluationResult.SaveOnly save:
                        await dataStore.SetRawStringDataAsync(save.newValue, cancellationToken).ConfigureAwait(false);
                        return TriggerExecutionResult.NoChangesDetected;
                    case EvaluationResult.Error error:
                        return TriggerExecutionResult.NewExecutionFailed(new Exception(error.message));
                    default:
                        return TriggerExecutionResult.NoChangesDetected;
                }
            }
        }
    }
}
