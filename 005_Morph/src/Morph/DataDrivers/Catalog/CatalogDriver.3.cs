/*
 * Carries out catalog operations against a Morph server: it fetches a dataset as a file reference,
 * sets a state item's value, edits descriptions and moves items. Each method first gets a
 * connection from connectionFactory with the caller's token. It then looks up the catalog item and
 * calls the connection's ApiClient with its ApiSession and a space name resolved from parentPath.
 * Server errors become exceptions carrying the server's message, and successful writes return an
 * empty transparent result.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Util;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.DataDrivers.MorphServer;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;

namespace Morph.DataDrivers.Catalog {
    public partial class CatalogDriver : Morph.FSContracts.Catalog.ICatalogServiceShim {
        /// <summary>
        /// Only dataset and query results are accepted from the lookup; log gathers messages that
        /// travel back with the single-row result.
        /// </summary>
        public async Task<RetrievalResult> GetDataset(CancellationToken Token, string Name, KeyValuePair<string, string>[] Properties, FSharpFunc<string, Unit> Report) {
            var log = new List<string>();
            var connection = await connectionFactory.Invoke(Token);
            var respFilter = await QueryCatalogItemAsync(connection, Name, [CatalogResultType.CatalogDatasetResult, CatalogResultType.CatalogQueryResult], log, Properties, Token);
            // A computed URL needs a server-side run before a file exists; no input dataset is
            // passed and Report receives progress. The computation's warnings join the log, a
            // missing computation item adds none, and the row's file column holds the run's
            // secondary text with directive "use_file".
            if (respFilter.Result is ComputedUrlResult) {
                var resultFiltered = await RunComputationAsync(connection, connection.SpaceName, Properties, respFilter, FSharpOption<Dataset>.None, Report, Token);
                log.AddRange((resultFiltered.GetComputationItem()?.Warnings ?? []).Select(a => a.Message));
                return RetrievalResult.SingleRowDataset([
                    ("file", Cell.New(resultFiltered.GetSecondaryText())),
                    ("__directive", Cell.New("use_file"))
            ], log.ToArray());
            }
            // A plain URL needs no run, so the URL is returned as the file, with its directive
            // taken from the string lookup.
            if (respFilter.Result is UrlResult urlResult) {
                return RetrievalResult.SingleRowDataset([
                    ("file", Cell.New(urlResult.Url)),
                    ("__directive", Cell.New(StringResolver.Lookup(-1523339072)))
            ], log.ToArray());
            }
            // Any other result kind on a found item ends here, naming the item and its result
            // type's description.
            throw new Exception($"Couldn't get {respFilter.Name} ({EnumUtil.GetEnumDescription(respFilter.ResultType)})");
        }

        public async Task<RetrievalResult> UpdateComputedState(CancellationToken token, FSharpOption<string> parentPath, MaterializedAssetDesignator designator, Cell value) {
            // The cell is turned into text before any connection work, so conversion problems
            // surface first.
            var valueKey = CellToText(value);
            var connection = await connectionFactory.Invoke(token);
            var spaceName = ResolveSpaceName(connection, parentPath);
            // Only the item's metadata is needed here, so its result is not loaded; a missing item
            // throws.
            var currentItem = await LookupCatalogItemAsync(connection, parentPath, designator, loadResult: false, throwExceptionsIfNotFound: true, token);
            // The item must be a CatalogItem holding a StateResult with a non-empty ValuePath,
            // checked in that order.
            if (currentItem is not CatalogItem currentItemx) throw new Exception($"Couldn't update {designator} because the item is not a proper Catalog State.");
            if (currentItemx.Result is not StateResult stateResult) throw new Exception($"Couldn't update {designator} because the item is not a proper Catalog State.");
            if (string.IsNullOrEmpty(stateResult.ValuePath)) throw new Exception($"Couldn't update {designator} because the item doesn't have an assigned path in the server's catalog.");
            // Only the item Id and the text value are sent; ValuePath is checked above but not
            // passed.
            var result = await connection.ApiClient.StateSetValue(connection.ApiSession, spaceName, currentItemx.Id, valueKey, token);

            if (result.IsError) throw new Exception($"Couldn't update state because {result.ErrorValue?.Message}");

            return RetrievalResult.NewTransparent([]);
        }

        public async Task<RetrievalResult> UpdateDescription(CancellationToken token, FSharpOption<string> parentPath, MaterializedAssetDesignator designator, FSharpOption<string> description, FSharpOption<string>? longDescription) {
            if (designator == null) throw new ArgumentNullException(nameof(designator));

            var connection = await connectionFactory.Invoke(token);
            // The result is loaded here because the whole item is posted back below, so its other
            // fields go back as they were read.
            var catalogItem = await LookupCatalogItemAsync(connection, parentPath, designator, loadResult: true, throwExceptionsIfNotFound: true, token);
            if (catalogItem is not CatalogItem catalogItemx) throw new Exception($"Couldn't create {designator} because the server side returned otherwise.");

            // A None option leaves that field as loaded; only supplied descriptions overwrite it.
            if (!OptionExt.IsNone(description)) catalogItemx.Description = description.Value;
            if (!OptionExt.IsNone(longDescription)) catalogItemx.LongDescription = longDescription.Value;

            #pragma warning disable CS0618 // Type or member is obsolete
            var resultUpdated = await connection.ApiClient.CatalogUpdateItem(connection.ApiSession, ResolveSpaceName(connection, parentPath), catalogItemx, token);
            #pragma warning restore CS0618 // Type or member is obsolete
            if (resultUpdated.IsError) throw new Exception($"Couldn't update description because {resultUpdated.ErrorValue?.Message}");

            return RetrievalResult.NewTransparent([]);
        }

        public async Task<RetrievalResult> Layout(CancellationToken token, FSharpOption<string> parentPath, MaterializedAssetDesignator sourceDesignator, MaterializedAssetDesignator targetDesignator, OverwriteBehavior overwriteBehavior) {
            if (sourceDesignator == null) throw new ArgumentNullException(nameof(sourceDesignator));

            var connection = await connectionFactory.Invoke(token);
            var theItem = await LookupCatalogItemAsync(connection, parentPath, sourceDesignator, loadResult: false, throwExceptionsIfNotFound: true, token);
            if (theItem is not CatalogItem item) throw new Exception($"Couldn't create {sourceDesignator} because the server side returned otherwise.");

            // The target designator is resolved to an id; when it has none, null is passed as the
            // destination directory.
            var targetDirectory = await ResolveAssetIdAsync(targetDesignator, parentPath, connection, true, token);
            var catalogItem = targetDirectory.HasValue ? new CatalogDirectory() { Id = targetDirectory.Value } : null;
            ExtendedMorphServerApiClient.OnConflict onConflictMethod;
            // Overwrite maps to Overwrite, Fail to Fail and DoNothing to Skip; any other behaviour
            // throws before the server is called.
            if (overwriteBehavior.IsOverwrite) onConflictMethod = Morph.DataDrivers.ExtendedMorphSdk.ExtendedMorphServerApiClient.OnConflict.Overwrite;
            else if (overwriteBehavior.IsFail) onConflictMethod = Morph.DataDrivers.ExtendedMorphSdk.ExtendedMorphServerApiClient.OnConflict.Fail;
            else if (overwriteBehavior.IsDoNothing) onConflictMethod = Morph.DataDrivers.ExtendedMorphSdk.ExtendedMorphServerApiClient.OnConflict.Skip;
            else throw new ArgumentOutOfRangeException(nameof(onConflictMethod));
            // The source item found above is moved within the space resolved from parentPath, and
            // any server error is rethrown with its message.
            var result = await connection.ApiClient.CatalogMoveItem(connection.ApiSession, ResolveSpaceName(connection, parentPath), item, catalogItem, onConflictMethod, token);
            if (result.IsError) throw new Exception($"Couldn't move item because {result.ErrorValue?.Message}");

            return RetrievalResult.NewTransparent([]);
        }
    }
}
