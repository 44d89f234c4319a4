/*
 * Serves three catalog requests: listing a folder's contents as a dataset, renaming a catalog
 * item, and reading the current value of a state item. Each public method first gets a connection
 * from connectionFactory. It then resolves its target, either a folder id or a catalog item,
 * through the shared helpers. Every server call is made with connection.ApiSession and a space
 * name resolved from the group option. Error responses are turned into exceptions rather than
 * returned.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Linq.RuntimeHelpers;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSExtras;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.DataDrivers.ExtendedMorphSdk.ApiModels;
using Morph.DataDrivers.MorphServer;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;
using Morph.FSExtras;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Morph.DataDrivers.ExtendedMorphSdk.ExtendedMorphServerApiClient;

namespace Morph.DataDrivers.Catalog
{
    public partial class CatalogDriver : ICatalogServiceShim
    {
        /// <summary>
        /// Lists the direct children of the folder that lhs resolves to and maps them into a
        /// dataset with nine columns in the order given.
        /// </summary>
        public async Task<RetrievalResult> Create(MaterializedAssetDesignator lhs, FSharpOption<string> group, CancellationToken rootCancellationToken)
        {
            if (lhs == null) throw new ArgumentNullException(nameof(lhs));
            CancellationToken cancellationToken = rootCancellationToken;
            var connection = await connectionFactory.Invoke(cancellationToken);
            var folderId = await ResolveAssetIdAsync(lhs, group, connection, true, cancellationToken);
            var items = await FetchChildItemsAsync(connection, ResolveSpaceName(connection, group), folderId, cancellationToken);
            // OfType keeps only CatalogItem entries, so any other CatalogItemBase kind in the
            // listing produces no row; each pair gives a column header and the selector that fills
            // it.
            return RetrievalResult.NewDataset(new CatalogItemDatasetMapper<CatalogItem>(
                ("Directory", (CatalogItem a) => a.ParentPath),
                ("Item name", (CatalogItem a) => a.Name),
                ("Item type", (CatalogItem a) => a.ResultType),
                ("Last modified", (CatalogItem a) => a.LastEdited),
                ("Definition", a => a.ResultSource),
                ("Parameters", a => a.ParameterNames),
                ("Connector", a => a.QueryConnector),
                ("Short description", a => a.Description),
                ("Long description", a => a.LongDescription)
                ).Map(items.OfType<CatalogItem>()));
        }

        /// <summary>
        /// Renames the item resolved from lhs within rhsGroup's space to newName, and returns a
        /// transparent result on success.
        /// </summary>
        public async Task<RetrievalResult> Update(
            MaterializedAssetDesignator lhs, FSharpOption<string> rhsGroup, OverwriteBehavior onConflict, string newName, CancellationToken rootCt)
        {
            if (lhs == null) throw new ArgumentNullException(nameof(lhs));
            CancellationToken cancellationToken = rootCt;
            var connection = await connectionFactory.Invoke(cancellationToken);
            var item = await LookupCatalogItemAsync(connection, rhsGroup, lhs, false, true, cancellationToken);
            // A lookup result that is null or is not a CatalogItem fails this pattern, so the
            // rename is refused.
            if (!(item is CatalogItem known))
                throw new Exception($"The unit {lhs} doesn't support modification");
            // Overwrite maps to Overwrite, Fail to Fail and DoNothing to Skip; any other
            // OverwriteBehavior case throws before the server is contacted.
            var renameOnConflict =
                onConflict.IsOverwrite ? OnConflict.Overwrite :
                onConflict.IsFail ? OnConflict.Fail :
                onConflict.IsDoNothing ? OnConflict.Skip :
                throw new ArgumentOutOfRangeException(nameof(onConflict));
            // The rename targets the item by its Id, not by its name.
            var response = await connection.ApiClient.CatalogRenameItem(
                connection.ApiSession, ResolveSpaceName(connection, rhsGroup),
                known.Id, newName, renameOnConflict, cancellationToken);
            // If ErrorValue is null, the message after the colon is empty.
            if (response.IsError)
                throw new Exception($"Failed to rename: {response.ErrorValue?.Message}");
            return RetrievalResult.NewTransparent();
        }

        public async Task<RetrievalResult> RetrieveItemState(MaterializedAssetDesignator lhs, FSharpOption<string> group, string reaction, FSharpOption<string> @params, CancellationToken rootCancellationToken)
        {
            CancellationToken cancellationToken = rootCancellationToken;
            var connection = await connectionFactory.Invoke(cancellationToken);
            var item = await LookupCatalogItemAsync(connection, group, lhs, false, true, cancellationToken);
            if (!(item is CatalogItem known))
                throw new Exception($"The item {lhs} isn't supported by the driver");
            // Only a StateResult that has a non-empty ValuePath is read; anything else is rejected
            // before the value request.
            if (!(known.Result is StateResult state))
                throw new Exception($"The item {lhs} isn't a state");
            if (string.IsNullOrEmpty(state.ValuePath))
                throw new Exception($"The item {lhs} isn't a STATE or it's reachable by another driver");
            var response = await connection.ApiClient.StateGetValue(connection.ApiSession, ResolveSpaceName(connection, group), known.Id, cancellationToken);
            // Errors are checked at two levels: the call itself, then the returned value, whose
            // Errors list is joined with "; " and treated as empty when null.
            if (response.IsError)
                throw new Exception($"Failed to obtain the STATE value: {response.ErrorValue?.Message}");
            if (response.ResultValue.IsError)
                throw new Exception($"Failed to obtain the STATE value: {string.Join("; ", response.ResultValue.Errors ?? Array.Empty<string>())}"); ;
            // Builds one row with two columns. For an item named Rate with value text "5" and a
            // whitespace display name, this gives Rate = 5 and DisplayName_Rate = Nothing, because
            // blank text becomes Cell.Nothing.
            return RetrievalResult.SingleRowDataset(new[] {
                (known.Name, string.IsNullOrWhiteSpace(response.ResultValue.ValueText) ? Cell.Nothing : Cell.New(response.ResultValue.ValueText)),
                ($"DisplayName_{known.Name}", string.IsNullOrWhiteSpace(response.ResultValue.MeaningDisplayName) ? Cell.Nothing : Cell.New(response.ResultValue.MeaningDisplayName))
                });
        }

        #region Private methods
        /// <summary>
        /// Pages through the folder's records 100 at a time, using offsets 0, 100, 200 and so on.
        /// It stops once the server's Item2 flag is false. If the third page reports no more, three
        /// calls are made and every page's items are appended in order.
        /// </summary>
        private async Task<List<CatalogItemBase>> FetchChildItemsAsync(IServerConnection connection, FSharpOption<string> dataPoolName, Guid? rhsFolderId, CancellationToken cancellationToken)
        {
            var result = new List<CatalogItemBase>();
            var offset = 0;
            var limit = 100;
            bool more = true;
            while (more)
            {
                // Cancellation is checked before each page request, so a long listing can be
                // stopped between pages.
                cancellationToken.ThrowIfCancellationRequested();
                var apiResult = await connection.ApiClient.CatalogListRecordsAsync(connection.ApiSession, ResolveSpaceName(connection, dataPoolName), rhsFolderId, false, offset, limit, cancellationToken);
                if (apiResult.IsError)
                    throw new Exception(apiResult.ErrorValue?.Message);
                more = apiResult.ResultValue.Item2;
                result.AddRange(apiResult.ResultValue.Item1);
                offset += limit;
            }
            return result;
        }
        #endregion
    }
}
