/*
 * Runs metric operations and asset lookups against a server connection. SingleMetricIncrementValue
 * and SingleMetricGetValue each get a connection from the factory and locate the dataset with
 * LookupCatalogItemAsync. They require a CatalogItem whose MetricResult has a non-empty ValuePath
 * before they call the metric API. CopyStreamToFileAsync writes a stream to a temporary file
 * beside the target and then swaps it into place. AssetResolver holds a query, connection, zone
 * name and token, and looks an asset up by id or by path, returning null when that key is absent
 * or the server reports it is not found.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;
using Morph.Server.Sdk.Exceptions;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Catalog
{
    public partial class CatalogDriver: Morph.FSContracts.Catalog.ICatalogServiceShim
    {
        public async Task<Morph.FSContracts.Catalog.RetrievalResult> SingleMetricIncrementValue(Cell incrementBy, CancellationToken cancellationToken, FSharpOption<string> driverOptionsJson, MaterializedAssetDesignator dataset)
        {
            // A Nothing cell passes this check and is sent to the server as a null increment,
            // while any other non-numeric cell is rejected before a connection is requested.
            if (!incrementBy.IsNothing && !incrementBy.IsNumber)
            {
                throw new Exception("Only numeric increments are supported");
            }
            else
            {
                IServerConnection connection = (await this.connectionFactory.Invoke(cancellationToken));
                string metricName = ResolveSpaceName(connection, driverOptionsJson);
                // The two boolean flags are the same as in SingleMetricGetValue, so both
                // operations resolve a dataset to a catalog item the same way.
                CatalogItemBase catalogItemBase = await LookupCatalogItemAsync(connection, driverOptionsJson, dataset, false, true, cancellationToken);
                if (!(catalogItemBase is CatalogItem catalogItem))
                    throw new Exception($"No metric catalog item has been matched for {dataset}");
                if (!(catalogItem.Result is Morph.CSContracts.Catalog.Results.MetricResult result))
                    throw new Exception($"No computed metric value exists in the selected metric catalog item for {dataset} (online computation requested)");
                // An empty ValuePath means no value has been computed yet, so the method stops
                // here without calling the metric API.
                if (string.IsNullOrEmpty(result.ValuePath))
                    throw new Exception($"No computed metric has been yet calculated for {dataset} (you may manually recompute it in the Gallery, or wait for the scheduled recalculation)");
                // For example, a Number cell holding 5 becomes 5m, and a Nothing cell becomes a
                // decimal? with no value.
                Nullable<decimal> asNullable = incrementBy is Cell.Number number ? number.Item : new Nullable<decimal>();
                FSharpResult<CatalogItemComputedMetric, Exception> incrementResult = await connection.ApiClient.MetricIncrementValue(connection.ApiSession, metricName, catalogItem.Id, asNullable, cancellationToken);
                // ErrorValue is read through ?., so if it is null the message ends right after the
                // colon.
                if (incrementResult.IsError)
                    throw new Exception("Error incrementing online metric value: " + (incrementResult.ErrorValue)?.Message);
                // The result is transparent with an empty name array, so no rows or columns are
                // handed back after a successful increment.
                return Morph.FSContracts.Catalog.RetrievalResult.NewTransparent(new string[0]);
            }
        }

        public async Task<Morph.FSContracts.Catalog.RetrievalResult> SingleMetricGetValue(CancellationToken cancellationToken, FSharpOption<string> driverOptionsJson, MaterializedAssetDesignator dataset)
        {
            IServerConnection connection = (await this.connectionFactory.Invoke(cancellationToken));
            CatalogItemBase catalogItemBase = await LookupCatalogItemAsync(connection, driverOptionsJson, dataset, false, true, cancellationToken);
            if (!(catalogItemBase is CatalogItem item))
                throw new Exception($"No metric catalog item has been matched for {dataset}");
            if (!(item.Result is Morph.CSContracts.Catalog.Results.MetricResult result))
                throw new Exception($"No computed metric value exists in the selected metric catalog item for {dataset} (online computation requested)");
            if (string.IsNullOrEmpty(result.ValuePath))
                throw new Exception($"No computed metric has been yet calculated for {dataset} (you may manually recompute it in the Gallery, or wait for the scheduled recalculation)");
            // The space name is resolved from the connection and driver options only after all
            // item checks pass, and it is then passed as the space argument of the API call.
            string connectionName = ResolveSpaceName(connection, driverOptionsJson);
            FSharpResult<CatalogItemComputedMetric, Exception> metricGetResult = await connection.ApiClient.MetricGetValue(connection.ApiSession, connectionName, item.Id, cancellationToken);
            if (metricGetResult.IsError)
                throw new Exception("Error getting online metric value: " + (metricGetResult.ErrorValue)?.Message);
            // This check is separate from the one above: here the call succeeded, but the computed
            // metric reports its own errors. A null Errors list joins to an empty message.
            if (metricGetResult.ResultValue.IsError)
                throw new Exception("Error getting metric value from server: " + string.Join(", ", metricGetResult.ResultValue.Errors ?? []));
            // This builds three columns keyed by the item name. For an item named "Sales" they are
            // "Sales", "Zone/Sales" and "ComputedText/Sales". A missing main value, a NoZone zone
            // or blank text each become Cell.Nothing, and the trailing empty array adds nothing
            // further.
            return Morph.FSContracts.Catalog.RetrievalResult.SingleRowDataset(new[]
            {
            (item.Name, metricGetResult.ResultValue.MainValue is decimal value? Cell.NewNumber(value) : Cell.Nothing),
            ("Zone/" + item.Name, metricGetResult.ResultValue.Zone == CatalogMetricZone.NoZone ? Cell.Nothing : Cell.New(metricGetResult.ResultValue.Zone.ToString())),
            ("ComputedText/" + item.Name, string.IsNullOrWhiteSpace(metricGetResult.ResultValue.MainValueText) ? Cell.Nothing : Cell.New(metricGetResult.ResultValue.MainValueText))
            }, []);
        }

        /// <summary>
        /// Writes a stream to a file and returns the target path. The data is copied into a
        /// randomly named temp file in the target's folder, and that file then replaces the target,
        /// so a copy that fails never lands at targetPath.
        /// </summary>
        private static async Task<string> CopyStreamToFileAsync(Stream source, string targetPath, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(targetPath))
                throw new ArgumentException("Target path is not specified", nameof(targetPath));
            // Cancellation is checked before any folder or file is touched.
            cancellationToken.ThrowIfCancellationRequested();
            string folder = Path.GetDirectoryName(targetPath);
            FileSystemUtil.CheckFolder(folder, true);
            // The temp file is created in the target's own folder, so the final replacement
            // happens within one directory.
            string tempPath = FileSystemUtil.GetRandomTempFileNameInFolder(folder, string.Empty, true);
            try
            {
                using (Stream destination = File.Open(tempPath, FileMode.Create))
                {
                    // The using block closes the temp file before the replacement step runs.
                    await source.CopyToAsync(destination, 8192, cancellationToken);
                }
                FileSystemUtil.ReplaceTargetFileWithTempFile(targetPath, tempPath, default(FileExistsOptionWithRename), cancellationToken);
                return targetPath;
            }
            catch (Exception)
            {
                // On any failure, cancellation included, the temp file is removed and the original
                // exception is rethrown unchanged.
                FileSystemUtil.DeleteTempFileIfExists(tempPath, true);
                throw;
            }
        }

        /// <summary>
        /// All four fields must be set before either resolve method is called, because the methods
        /// read them but never change them.
        /// </summary>
        private sealed class AssetResolver
        {
            public AssetResolveQuery Query;
            public IServerConnection Connection;
            public string ZoneName;
            public CancellationToken Token;

            internal async Task<Morph.FSContracts.Catalog.ResolvedAssetInfo> ResolveById()
            {
                if (!Query.AssetId.HasValue)
                {
                    return null;
                }
                else
                {
                    FSharpResult<CatalogItemBase, Exception> apiResult = await Connection.ApiClient.CatalogGetEntity(Connection.ApiSession, ZoneName, Query.AssetId.Value, false, false, false, false, Token);
                    if (apiResult.IsError)
                    {
                        // A not-found error is turned into null, the same result as a query
                        // without an id; every other API error is rethrown.
                        if (apiResult.ErrorValue is MorphApiNotFoundException)
                            return null;
                        throw apiResult.ErrorValue;
                    }
                    // The entity exists but is some other CatalogItemBase type, and that is
                    // treated as an error rather than as not found.
                    if (!(apiResult.ResultValue is CatalogItem catalogItem))
                        throw new Exception($"Item {Query.AssetId.Value} is not a catalog item");
                    // The result records that the match came from the id.
                    return ToResolvedAssetInfo(catalogItem, AssetResolvedBy.Id);
                }
            }

            internal async Task<Morph.FSContracts.Catalog.ResolvedAssetInfo> ResolveByPath()
            {
                if (string.IsNullOrWhiteSpace(Query.AssetPath))
                {
                    return null;
                }
                else
                {
                    // Trailing slashes and backslashes are trimmed first, so "Reports/Sales/" is
                    // looked up as "Reports/Sales".
                    FSharpResult<CatalogItemBase, Exception> apiResult = await Connection.ApiClient.CatalogGetEntity(Connection.ApiSession, ZoneName, Query.AssetPath.TrimEnd('\\', '/'), Token);
                    if (apiResult.IsError)
                    {
                        if (apiResult.ErrorValue is MorphApiNotFoundException)
                            return null;
                        throw apiResult.ErrorValue;
                    }
                    if (!(apiResult.ResultValue is CatalogItem catalogItem))
                        throw new Exception("Item " + Query.AssetPath + " is not a catalog item");
                    // The result records that the match came from the path.
                    return ToResolvedAssetInfo(catalogItem, AssetResolvedBy.Path);
                }
            }
        }
    }
}
