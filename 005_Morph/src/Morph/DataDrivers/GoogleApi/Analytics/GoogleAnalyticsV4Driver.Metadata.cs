using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.GoogleApi.Analytics.Dto;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.GoogleApi.Analytics
{
    public partial class GoogleAnalyticsV4Driver
    {
        /// <summary>
        /// Reads the property's metadata and returns its dimensions (<paramref name="dimensions"/> true) or
        /// its metrics, each by its API name with its readable name.
        /// </summary>
        private async Task<IList<Ga4Column>> ReadMetadata(bool dimensions, CancellationToken token)
        {
            JToken metadata = await service
                .GetRequest($"properties/{connector.PropertyId}/metadata")
                .ExecuteGetJToken(token)
                .ConfigureAwait(false);

            var columns = new List<Ga4Column>();
            foreach (JToken item in metadata.SelectTokens(dimensions ? "$.dimensions[*]" : "$.metrics[*]"))
            {
                string apiName = item.Value<string>("apiName");
                string uiName = item.Value<string>("uiName");
                columns.Add(dimensions ? Ga4Column.DimensionColumn(apiName, uiName) : Ga4Column.MetricColumn(apiName, uiName));
            }

            return columns;
        }
    }
}
