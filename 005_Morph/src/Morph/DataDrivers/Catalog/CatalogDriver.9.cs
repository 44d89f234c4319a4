/*
 * Writes a numeric value to a catalog metric on the server. SetValue delegates to setValueInner,
 * which checks the cell and opens a connection. It then resolves the configuration name and looks
 * up the catalog item, which must carry a metric result with a value path, and finally calls
 * MetricSetValue on the API client. Every failure is raised as an exception, and success returns
 * an empty transparent result.
 */
using Microsoft.FSharp.Core;
using Morph.DataDrivers.MorphServer;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Catalog {

    public partial class CatalogDriver : ICatalogServiceShim {

        // === Metrics

        private async Task<Morph.FSContracts.Catalog.RetrievalResult> setValueInner(Morph.FSContracts.Cell value, FSharpOption<string> morph, MaterializedAssetDesignator designator, CancellationToken cancellationToken) {

            // Check the input parameters
            if (!value.IsNothing && !value.IsNumber) {
                // Only Nothing and Number cells get past this check. A Nothing cell continues and
                // is sent below as a null value string.
                throw new Exception($"Setting metric values is currently only supported for numerical metrics.");
            }

            // Connect to server
            var serverConnection = await connectionFactory.Invoke(cancellationToken);
            // The configuration name is resolved from this connection and the optional morph, so
            // the connection has to be opened first.
            var configName = ResolveSpaceName(serverConnection, morph);

            // Fetch the metric
            var asset = await LookupCatalogItemAsync(serverConnection, morph, designator, false, true, cancellationToken);
            // Both casts use the same error message, so a wrong item type and a missing metric
            // result look alike to the caller.
            var metric = asset as Morph.CSContracts.Catalog.CatalogItem
                ?? throw new Exception($"Unexpected return value from `getMaterializedAssetImpl` while fetching metric '{designator}'.");
            var metricResult = metric.Result as Morph.CSContracts.Catalog.Results.MetricResult
                ?? throw new Exception($"Unexpected return value from `getMaterializedAssetImpl` while fetching metric '{designator}'.");
            // The value path is not read later in this method, so an empty path only stops the
            // write.
            if (string.IsNullOrEmpty(metricResult.ValuePath)) {
                throw new Exception($"Cannot acces file path for metric result for '{designator}'.");
            }

            // Set the metric value, from the input parameter, it currently supports only numeric
            var valueStr = (value as Morph.FSContracts.Cell.Number)?.Item;
            // The metric is addressed by its catalog Id within the resolved configuration, not by
            // the designator.
            var mr = await serverConnection.ApiClient
                .MetricSetValue(serverConnection.ApiSession, configName, metric.Id, valueStr, cancellationToken);
            if (mr.IsError) {
                // If ErrorValue is null, the message simply ends after the period.
                throw new Exception($"Failed to set metric value. {mr.ErrorValue?.Message}");
            }

            // All good
            return RetrievalResult.NewTransparent(new string[] { });
        }

        #region ICatalogServiceShim

        public Task<RetrievalResult> SetValue(Cell value, FSharpOption<string> morph, MaterializedAssetDesignator designator, CancellationToken cancellationToken) {
            return setValueInner(value, morph, designator, cancellationToken);
        }

        #endregion
    }
}
