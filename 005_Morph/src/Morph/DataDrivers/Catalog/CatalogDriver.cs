using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Bigquery.v2;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Computations;
using Morph.CSContracts.Tables;
using Morph.DataDrivers.Artifactory;
using Morph.DataDrivers.AWS;
using Morph.DataDrivers.Google;
using Morph.DataDrivers.Hibc;
using Morph.DataDrivers.MorphServer;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;
using Morph.FSContracts.RunEnvironments;
using Newtonsoft.Json;

namespace Morph.DataDrivers.Catalog
{
    /// <summary>
    /// Provides methods for the Database driving using the Morph.Server REST API.
    /// </summary>
    public partial class CatalogDriver : ICatalogServiceShim
    {
        /// <summary>
        /// The factory is called on every operation with the requested space, so each call gets its
        /// own connection.
        /// </summary>
        private readonly ServerSpaceConnectionFactory connectionFactory;

        /// <summary>
        /// One deserializer is shared across all calls on this driver, and it is set up for
        /// datasets that are not encoded.
        /// </summary>
        private readonly HIBCDeserializer hibcDeserializer = HIBCDeserializer.CreateForNotEncodedDataset();

        /// <summary>
        /// Initializes an instance of <see cref="CatalogDriver"/>.
        /// </summary>
        /// <param name="factory">factory for connections to Morph.Server.</param>
        public CatalogDriver(ServerSpaceConnectionFactory factory)
        {
            connectionFactory = factory;
        }

        public async Task<RetrievalResult> CreateDirectory(FSharpOption<string> spaceName, MaterializedAssetDesignator parentPath, string desiredName, bool failIfExists, CancellationToken token)
        {
            // The same spaceName option is passed both to the factory and to ResolveSpaceName. The
            // factory chooses the connection, and the resolved name is what the server receives.
            var connection = connectionFactory(spaceName);
            // A failIfExists of false lets the call succeed when a folder with that name is
            // already present under the parent.
            var response = await connection.CreateDirectory(ResolveSpaceName(connection, spaceName), parentPath, desiredName, failIfExists, token);
            return response.ToRetrievalResult();
        }

        public async Task<RetrievalResult> DeleteDirectory(FSharpOption<string> spaceName, MaterializedAssetDesignator targetPath, bool failIfNotFound, CancellationToken token)
        {
            var connection = connectionFactory(spaceName);
            // A failIfNotFound of false makes deleting a folder that is not there succeed instead
            // of failing.
            var response = await connection.DeleteDirectory(ResolveSpaceName(connection, spaceName), targetPath, failIfNotFound, token);
            return response.ToRetrievalResult();
        }

        public async Task<RetrievalResult> MoveDirectory(FSharpOption<string> spaceName, MaterializedAssetDesignator directoryPath, MaterializedAssetDesignator targetDirectoryPath, bool failIfExists, CancellationToken token)
        {
            var connection = connectionFactory(spaceName);
            // A failIfExists of false lets the move go ahead when the target already holds a
            // folder with that name.
            var response = await connection.MoveDirectory(ResolveSpaceName(connection, spaceName), directoryPath, targetDirectoryPath, failIfExists, token);
            return response.ToRetrievalResult();
        }

        public async Task<RetrievalResult> RenameDirectory(FSharpOption<string> spaceName, MaterializedAssetDesignator targetDirectoryPath, string desiredName, bool failIfExists, CancellationToken token)
        {
            var connection = connectionFactory(spaceName);
            // A failIfExists of false lets the rename go ahead when a sibling folder already has
            // the desired name.
            var response = await connection.RenameDirectory(ResolveSpaceName(connection, spaceName), targetDirectoryPath, desiredName, failIfExists, token);
            return response.ToRetrievalResult();
        }

        /// <summary>
        /// Sets a value for a metric identified by <see cref="MaterializedAssetDesignator"/>.
        /// </summary>
        /// <param name="token">optional <see cref="CancellationToken"/>.</param>
        /// <param name="assetPath">path to the metric.</param>
        /// <param name="value">new value.</param>
        /// <returns>operation result.</returns>
        public async Task<RetrievalResult> SetMetricValue(FSharpOption<string> spaceName, MaterializedAssetDesignator assetPath,
            Cell value, CancellationToken token)
        {
            var connection = connectionFactory(spaceName);
            // The metric value is sent as text. An error cell throws before the request is made.
            var response = await connection.SetMetricState(ResolveSpaceName(connection, spaceName), assetPath, CellToText(value), token);
            return response.ToRetrievalResult();
        }

        /// <summary>
        /// Gets a value for a metric identified by <see cref="MaterializedAssetDesignator"/>.
        /// </summary>
        /// <param name="token">optional <see cref="CancellationToken"/>.</param>
        /// <param name="assetPath">path to the metric.</param>
        /// <returns>operation result.</returns>
        public async Task<RetrievalResult> GetMetricValue(FSharpOption<string> spaceName, 
            MaterializedAssetDesignator assetPath, CancellationToken token)
        {
            var connection = connectionFactory(spaceName);
            var response = await connection.GetMetricValue(ResolveSpaceName(connection, spaceName), assetPath, token);
            return response.ToRetrievalResult();
        }

        /// <summary>
        /// Increments value of a metric identified by <see cref="MaterializedAssetDesignator"/>.
        /// </summary>
        /// <param name="token">optional <see cref="CancellationToken"/>.</param>
        /// <param name="assetPath">path to the metric.</param>
        /// <param name="value">increment value.</param>
        /// <returns>operation result.</returns>
        public async Task<RetrievalResult> IncrementMetric(FSharpOption<string> spaceName, MaterializedAssetDesignator assetPath,
            Cell value, CancellationToken token)
        {
            var connection = connectionFactory(spaceName);
            // The increment is sent as text in the same form as a set value, so the server has to
            // parse it as a number.
            var response = await connection.IncrementMetric(ResolveSpaceName(connection, spaceName), assetPath, CellToText(value), token);
            return response.ToRetrievalResult();
        }

        /// <summary>
        /// Sets a value for a scalar state identified by <see cref="MaterializedAssetDesignator"/>.
        /// </summary>
        /// <param name="token">optional <see cref="CancellationToken"/>.</param>
        /// <param name="assetPath">path to the state.</param>
        /// <param name="value">new value.</param>
        /// <returns>operation result.</returns>
        public async Task<RetrievalResult> SetStateValue(FSharpOption<string> spaceName, MaterializedAssetDesignator assetPath,
            Cell value, CancellationToken token)
        {
            var connection = connectionFactory(spaceName);
            // State values follow the same text conversion as metrics, so a Nothing cell is sent
            // as a null value.
            var response = await connection.SetScalarState(ResolveSpaceName(connection, spaceName), assetPath, CellToText(value), token);
            return response.ToRetrievalResult();
        }

        /// <summary>
        /// Gets a value for a scalar state identified by <see cref="MaterializedAssetDesignator"/>.
        /// </summary>
        /// <param name="token">optional <see cref="CancellationToken"/>.</param>
        /// <param name="assetPath">path to the state.</param>
        /// <returns>operation result.</returns>
        public async Task<RetrievalResult> GetStateValue(FSharpOption<string> spaceName, MaterializedAssetDesignator assetPath, CancellationToken token)
        {
            var connection = connectionFactory(spaceName);
            var response = await connection.GetScalarState(ResolveSpaceName(connection, spaceName), assetPath, token);
            return response.ToRetrievalResult();
        }

        /// <summary>
        /// Converts a cell to the text form the server expects for metric and state values. A null
        /// or Nothing cell becomes null and is sent as no value.
        /// </summary>
        private static string CellToText(Cell cell)
        {
            //if there is a null then retreat gracefully without an exception
            if (cell == null) { return null; }
            if (cell.IsNothing) { return null; }

            //the below we know to be a type of cell so we send as our own type
            if (cell is Cell.Text) { return ((Cell.Text)cell).Item; }
            // Numbers are written with the invariant culture, so the same value is written the
            // same way on every machine. For example, 1.5 becomes "1.5".
            if (cell is Cell.Number) { return ((Cell.Number)cell).Item.ToString(System.Globalization.CultureInfo.InvariantCulture); }
            // Booleans become "True" or "False", following .NET formatting.
            if (cell is Cell.Boolean) { return ((Cell.Boolean)cell).Item.ToString(); }

            //if it gets here then throw an exception because this type is not supported
            if (cell.IsError) { throw new InvalidOperationException($"transfering Cell error is not supported at this time"); }

            //if it is not a type that is supported and doesnt fit these conditions then throw an exception
            throw new ArgumentException($"the Cell value type is not able to be transfered to the server",
                               $"Use a conformant value type to set the state or metric");
        }

        /// <summary>
        /// Gets the names of the fields in a file or database items.
        /// </summary>
        /// <param name="spaceName">desired space, <c>null</c> to perform on the default space.</param>
        /// <param name="targetAssetPath">path to a file or DB item.</param>
        /// <param name="token"><see cref="CancellationToken"/> object.</param>
        /// <returns><see cref="RetrievalResult"/> object.</returns>
        public async Task<RetrievalResult> ListFields(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator targetAssetPath,
            CancellationToken token)
        {
            var connection = connectionFactory(spaceName);
            var response = await connection.GetFieldNames(ResolveSpaceName(connection, spaceName), targetAssetPath, token);
            return response.ToRetrievalResult();
        }

        /// <summary>
        /// Deletes fields from a file or database item.
        /// </summary>
        /// <param name="spaceName">desired space, <c>null</c> to perform on the default space.</param>
        /// <param name="targetAssetPath">path to a file or DB item.</param>
        /// <param name="specificFieldNames">the names of the fields to delete. <c>null</c> to delete all field names.</param>
        /// <returns><see cref="RetrievalResult"/> object.</returns>
        public async Task<RetrievalResult> DeleteFields(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator targetAssetPath,
            FSharpOption<string[]> specificFieldNames,
            CancellationToken token)
        {
            var connection = connectionFactory(spaceName);
            // An option of None becomes null, which the doc comment above defines as deleting all
            // fields, not none of them.
            var response = await connection.DeleteFields(ResolveSpaceName(connection, spaceName), targetAssetPath, FSharpOption<string[]>.get_IsSome(specificFieldNames) ? specificFieldNames.Value : null, token);
            return response.ToRetrievalResult();
        }

        /// <summary>
        /// Deletes a file or database item.
        /// </summary>
        /// <param name="spaceName">desired space, <c>null</c> to perform on the default space.</param>
        /// <param name="targetAssetPath">path to a file or DB item.</param>
        /// <param name="failIfNotExists">if <c>true</c>, the operation will fail if the item does not exist.</param>
        /// <param name="token"><see cref="CancellationToken"/> object.</param>
        /// <returns><see cref="RetrievalResult"/> object.</returns>
        public async Task<RetrievalResult> DeleteItem(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator targetAssetPath,
            bool failIfNotExists,
            CancellationToken token)
        {
            var connection = connectionFactory(spaceName);
            // A failIfNotExists of false makes deleting an item that is not there succeed instead
            // of failing.
            var response = await connection.DeleteCatalogItem(ResolveSpaceName(connection, spaceName), targetAssetPath, failIfNotExists, token);
            return response.ToRetrievalResult();
        }

        /// <summary>
        /// Moves a file or database item.
        /// </summary>
        /// <param name="spaceName">desired space, <c>null</c> to perform on the default space.</param>
        /// <param name="targetAssetPath">path to a file or DB item.</param>
        /// <param name="targetDirectoryPath">a directory where the item must be moved. <c>null</c> for the root.</param>
        /// <param name="overwriteBehavior">an <see cref="OverwriteBehavior"/> to use when a file or database item with the same name is already present in the target location.</param>
        /// <param name="token"><see cref="CancellationToken"/> object.</param>
        /// <returns><see cref="RetrievalResult"/> object.</returns>
        public async Task<RetrievalResult> MoveItem(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator targetAssetPath,
            MaterializedAssetDesignator targetDirectoryPath,
            OverwriteBehavior overwriteBehavior,
            CancellationToken token)
        {
            var connection = connectionFactory(spaceName);
            // Name clashes at the target directory are handled by the server according to
            // overwriteBehavior.
            var response = await connection.MoveItem(ResolveSpaceName(connection, spaceName), targetAssetPath, targetDirectoryPath, overwriteBehavior, token);
            return response.ToRetrievalResult();
        }

        /// <summary>
        /// Renames a file or database item.
        /// </summary>
        /// <param name="spaceName">desired space, <c>null</c> to perform on the default space.</param>
        /// <param name="targetAssetPath">path to a file or DB item.</param>
        /// <param name="desiredName">new asset name.</param>
        /// <param name="overwriteBehavior">an <see cref="OverwriteBehavior"/> to use when a file or database item with the same name is already present in the target location.</param>
        /// <param name="token"><see cref="CancellationToken"/> object.</param>
        /// <returns><see cref="RetrievalResult"/> object.</returns>
        public async Task<RetrievalResult> RenameItem(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator targetAssetPath,
            string desiredName,
            OverwriteBehavior overwriteBehavior,
            CancellationToken token)
        {
            var connection = connectionFactory(spaceName);
            // Name clashes with the new name are handled by the server according to
            // overwriteBehavior.
            var response = await connection.RenameCatalogItem(ResolveSpaceName(connection, spaceName), targetAssetPath, desiredName, overwriteBehavior, token);
            return response.ToRetrievalResult();
        }

        /// <summary>
        /// Saves new metainformation for an existing data stream.
        /// </summary>
        /// <param name="spaceName">desired space, <c>null</c> to perform on the default space.</param>
        /// <param name="targetAssetPath">path to a file or DB item.</param>
        /// <param name="nameColumn">a column name for field name of a new data stream.</param>
        /// <param name="descriptionColumn">a column name for field description of a new data stream.</param>
        /// <param name="isOptionalColumn">a column name for field "is optional" of a new data stream.</param>
        /// <param name="deleteNotMatchedFields">to clear out all the existing metadata fields which are not matched with a new schema.</param>
        /// <param name="fields">a <see cref="Dataset"/> object which contains new fields.</param>
        /// <param name="token"><see cref="CancellationToken"/> object.</param>
        /// <returns><see cref="RetrievalResult"/> object.</returns>
        public async Task<RetrievalResult> AddOrUpdateFields(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator targetAssetPath,
            string nameColumn,
            FSharpOption<string> descriptionColumn,
            FSharpOption<string> isOptionalColumn,
            bool deleteNotMatchedFields,
            Dataset fields,
            CancellationToken token)
        {
            var connection = connectionFactory(spaceName);
            // Unset description and optional-flag column names are sent as null. The Dataset is
            // cast to DataSet, so it must support that conversion or the cast throws before any
            // request is sent.
            var response = await connection.AddOrUpdateFields(ResolveSpaceName(connection, spaceName), targetAssetPath, nameColumn, FSharpOption<string>.get_IsSome(descriptionColumn) ? descriptionColumn.Value : null, FSharpOption<string>.get_IsSome(isOptionalColumn) ? isOptionalColumn.Value : null, deleteNotMatchedFields, (DataSet)fields, token);
            return response.ToRetrievalResult();
        }

        public async Task<RetrievalResult> UpdateDescriptions(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator targetAssetPath,
            FSharpOption<string> description,
            FSharpOption<string> longDescription,
            CancellationToken token)
        {
            var connection = connectionFactory(spaceName);
            // None for either description is passed as null, so both descriptions go to the server
            // in a single call.
            var response = await connection.UpdateDescriptions(ResolveSpaceName(connection, spaceName), targetAssetPath, FSharpOption<string>.get_IsSome(description) ? description.Value : null, FSharpOption<string>.get_IsSome(longDescription) ? longDescription.Value : null, token);
            return response.ToRetrievalResult();
        }

        /// <summary>
        /// Gets the list of subdirectories that reside in the specified directory.
        /// </summary>
        /// <param name="spaceName">desired space, <c>null</c> to perform on the default space.</param>
        /// <param name="parentDirectory">a parent directory path. <c>null</c> for the root.</param>
        /// <param name="token"><see cref="CancellationToken"/> object.</param>
        /// <returns>a list of <see cref="CatalogItem"/> objects as <see cref="CatalogDirectory"/> instances.</returns>
        public async Task<RetrievalResult> ListDirectories(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator parentDirectory,
            CancellationToken token)
        {
            var connection = connectionFactory(spaceName);
            // Only folders are returned here. Use ListItems for the other entries.
            var response = await connection.ListDirectories(ResolveSpaceName(connection, spaceName), parentDirectory, token);
            return response.ToRetrievalResult();
        }

        /// <summary>
        /// Gets the list of items that reside in the specified directory.
        /// </summary>
        /// <param name="spaceName">desired space, <c>null</c> to perform on the default space.</param>
        /// <param name="assetDirectory">a directory path. <c>null</c> for the root.</param>
        /// <param name="token"><see cref="CancellationToken"/> object.</param>
        /// <returns>a list of <see cref="CatalogItem"/> objects.</returns>
        public async Task<RetrievalResult> ListItems(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator assetDirectory,
            CancellationToken token)
        {
            var connection = connectionFactory(spaceName);
            // A null type filter asks for items of every result type, not a limited set.
            var response = await connection.ListCatalogItems(ResolveSpaceName(connection, spaceName), assetDirectory, (CatalogResultType[])null, token);
            return response.ToRetrievalResult();
        }

        /// <summary>
        /// Runs or fetches a dataset item by path. Its status messages go through statusBoradcast
        /// as they arrive.
        /// </summary>
        public partial Task<RetrievalResult> RetrieveDatasetItem(
            FSharpOption<string> spaceName,
            string itemPath,
            FSharpOption<string> outputFilePath,
            KeyValuePair<string, string>[] parameters,
            FSharpOption<Dataset> inputDataset,
            FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor,
            FSharpFunc<string, Unit> statusBoradcast,
            CancellationToken token);

        /// <summary>
        /// Finds a catalog item from the query and reports how it was found.
        /// </summary>
        public partial Task<ResolveAssetResult> ResolveAsset(FSharpOption<string> spaceName, AssetResolveQuery query, CancellationToken token);

        /// <summary>
        /// Returns the direct children of a parent path. The optional catalog id can be used to
        /// pick the parent by id.
        /// </summary>
        private partial Task<List<CatalogItemBase>> FetchChildItemsAsync(IServerConnection connection,
            FSharpOption<string> parentPath, Guid? catalogId, CancellationToken token);

        public partial Task<RetrievalResult> RetrieveFileItem(
            FSharpOption<string> spaceName,
            string itemPath,
            FSharpOption<string> outputFilePath,
            KeyValuePair<string, string>[] parameters,
            FSharpFunc<string, Unit> statusBoradcast,
            CancellationToken token);

        public partial Task<RetrievalResult> RetrieveUrlItem(
            FSharpOption<string> spaceName,
            string itemPath,
            KeyValuePair<string, string>[] parameters,
            FSharpFunc<string, Unit> statusBoradcast,
            CancellationToken token);

        private async Task<string> ReadTextAsync(string fileSuffix, Stream source, CancellationToken token)
        {
            // The name is a GUID with its dashes removed, followed by the suffix. It is relative,
            // so the file lands in the process's current directory, and the GUID keeps calls that
            // run at the same time from colliding on one name.
            var fileName = Guid.NewGuid().ToString().Replace("-", "") + fileSuffix;

            // FileMode.Create truncates any file that already has this name. FileShare.None keeps
            // other openers out until the copy is done, and the final true asks for asynchronous
            // I/O so CopyToAsync does not block a thread.
            using (var sw = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 81920, true))
            {
                // The 81920-byte buffer matches the stream's buffer size. Cancelling through the
                // token can leave a partly written file behind.
                await source.CopyToAsync(sw, 81920, token);
                sw.Close();
            }
            // The caller gets the path of the written file, not its contents, and the file stays
            // on disk after this method returns.
            return fileName;
        }

        /// <summary>
        /// Looks up an item by path. The direct types and the recursive types limit which kinds of
        /// item can match.
        /// </summary>
        private partial Task<CatalogItem> QueryCatalogItemAsync(IServerConnection connection, string path,
            CatalogResultType[] directTypes, List<string> recursiveTypes,
            KeyValuePair<string, string>[] parameters, CancellationToken token);

        /// <summary>
        /// Starts a server-side computation for the item and keeps polling until it finishes,
        /// passing progress messages to the status callback.
        /// </summary>
        private partial Task<ComputationState2> RunComputationAsync(IServerConnection connection,
            string path, KeyValuePair<string, string>[] parameters, CatalogItem item,
            FSharpOption<Dataset> inputDataset, FSharpFunc<string, Unit> statusBoradcast,
            CancellationToken token);

        /// <summary>
        /// Finds a catalog item by designator. When throwIfMissing is set, a missing item raises an
        /// error instead of returning nothing.
        /// </summary>
        private partial Task<CatalogItemBase> LookupCatalogItemAsync(IServerConnection connection,
            FSharpOption<string> spaceName, MaterializedAssetDesignator path,
            bool useMetadata, bool throwIfMissing, CancellationToken token);

        /// <summary>
        /// Turns a designator into a catalog id. The result is null when the item is missing and
        /// throwIfMissing is false.
        /// </summary>
        private partial Task<Guid?> ResolveAssetIdAsync(MaterializedAssetDesignator path,
            FSharpOption<string> spaceName, IServerConnection connection,
            bool throwIfMissing, CancellationToken token);

        /// <summary>
        /// Builds the resolve result from a catalog item. Null path, name, description and icon
        /// become empty strings so that consumers never see null.
        /// </summary>
        private static ResolvedAssetInfo ToResolvedAssetInfo(CatalogItem item, AssetResolvedBy resolvedBy)
        {
            CatalogItemBase itemBase = item;
            // The item is read through its base type for Id, FullPath and Name, because those
            // members are taken from CatalogItemBase here.
            return new ResolvedAssetInfo(itemBase.Id, itemBase.FullPath ?? "", itemBase.Name ?? "", item.Description ?? "", item.IconName ?? "",
                resolvedBy, item.IsComputed,
                item.ResultType == CatalogResultType.ServerFile || item.ResultType == CatalogResultType.ServerTable);
        }

        /// <summary>
        /// An explicit space name wins over the connection's own space. If neither is set, this
        /// throws before any request is sent, so each public method fails early when no space can
        /// be found.
        /// </summary>
        private string ResolveSpaceName(IServerConnection connection, FSharpOption<string> spaceName)
        {
            // IsSome on a null option yields false, so a null spaceName also falls back to the
            // connection's space.
            var name = spaceName.IsSome() ? spaceName.Value : connection.SpaceName;
            return name ?? throw new ArgumentNullException(nameof(spaceName), "not set");
        }

        /// <summary>
        /// Forwards only the status messages that have not been sent to the sink yet, and returns
        /// the new count for the caller to pass back on its next poll. For example, if
        /// reportedCount is 2 and Statuses holds 5 entries, messages 2, 3 and 4 are sent and 5 is
        /// returned.
        /// </summary>
        private static int ReportStatuses(int reportedCount, ComputationItem computationItem, FSharpFunc<string, Unit> sink)
        {
            var index = reportedCount;
            // A null Statuses array counts as zero entries, so nothing is sent and the loop ends
            // at once.
            while (index < (computationItem.Statuses?.Length ?? 0))
            {
                sink.Invoke(computationItem.Statuses?[index].Message);
                index++;
            }
            // The return value is the full length of the array, not the number sent in this call,
            // so feeding it back keeps earlier messages from being sent twice. If the array comes
            // back shorter than reportedCount, nothing is sent and the smaller length becomes the
            // new count.
            return computationItem.Statuses?.Length ?? 0;
        }

        /// <summary>
        /// Holds a finished computation together with two text values, so that the dataset, file
        /// and link retrieval paths can read them after the run completes.
        /// </summary>
        private sealed class ComputationState2
        {
            private readonly ComputationItem computationItem;
            private readonly string primaryText;
            private readonly string secondaryText;

            public ComputationState2(ComputationItem computationItem, string primaryText, string secondaryText)
            {
                this.computationItem = computationItem;
                this.primaryText = primaryText;
                this.secondaryText = secondaryText;
            }

            public ComputationItem GetComputationItem()
            {
                return computationItem;
            }

            public string GetPrimaryText()
            {
                return primaryText;
            }

            public string GetSecondaryText()
            {
                return secondaryText;
            }
        }
    }
}
