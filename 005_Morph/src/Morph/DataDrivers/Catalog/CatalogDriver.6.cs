using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.DataDrivers.MorphServer;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Exceptions;
using Morph.Server.Sdk.Model;
using Morph.FSContracts.Catalog;

namespace Morph.DataDrivers.Catalog {

public partial class CatalogDriver : ICatalogServiceShim {

    /// <summary>
    /// Gets a catalog item by its id or path
    /// </summary>
    /// <param name="connection">Server connection to use</param>
    /// <param name="scope">Optional space scope</param>
    /// <param name="designator">Item designator. Item id or item path can be used</param>
    /// <param name="useMetadata">If true, the item is requested together with its metadata</param>
    /// <param name="throwIfMissing">If true, a missing item raises an exception instead of returning null</param>
    /// <param name="cancellationToken">Cancellation token to cancel the API call</param>
    /// <returns>Catalog item, or null if it was not found</returns>
    private async Task<CatalogItemBase> LookupCatalogItemAsync(
        IServerConnection connection,
        FSharpOption<String> scope,
        MaterializedAssetDesignator designator,
        Boolean useMetadata,
        Boolean throwIfMissing,
        CancellationToken cancellationToken
    ) {

        FSharpResult<CatalogItemBase, Exception> catalogItem;
        switch (designator) {

            case MaterializedAssetDesignator.Id id:

                catalogItem =
                    await connection.ApiClient.CatalogGetEntity(
                        connection.ApiSession,
                        this.ResolveSpaceName(connection, scope),
                        id.itemId,
                        useMetadata,
                        false,
                        useMetadata,
                        false,
                        cancellationToken
                    );
                break;

            case MaterializedAssetDesignator.Path path:
                // Path lookups use a separate endpoint when metadata is wanted, while id lookups
                // pass the metadata flag straight through to a single call.
                if (useMetadata) {
                    catalogItem =
                        await connection.ApiClient.CatalogGetEntityWithMetadata(
                            connection.ApiSession,
                            this.ResolveSpaceName(connection, scope),
                            path.itemPath,
                            cancellationToken
                        );
                } else {
                    catalogItem =
                        await connection.ApiClient.CatalogGetEntity(
                            connection.ApiSession,
                            this.ResolveSpaceName(connection, scope),
                            path.itemPath,
                            cancellationToken
                        );
                }
                break;

            default:
                // Only the Id and Path designator cases are handled; any other case is rejected
                // here.
                throw new ArgumentOutOfRangeException(nameof(designator));
        }

        // A failed call other than not-found is surfaced with its own API message; a not-found
        // error and a successful call that returns no item are treated alike, as "not found" or null.
        if (catalogItem.IsError && !(catalogItem.ErrorValue is MorphApiNotFoundException)) {
            throw new Exception($"API Error: {catalogItem.ErrorValue?.Message}");
        }
        if (catalogItem.IsError || catalogItem.ResultValue == null) {
            if (throwIfMissing) {
                throw new Exception($"No catalog item ({designator}) found on Morph Server.");
            } else {
                return null;
            }
        }
        return catalogItem.ResultValue;
    }

    /// <summary>
    /// Creates a directory within the catalog
    /// </summary>
    /// <param name="directoryName">Name of the directory to be created</param>
    /// <param name="designator">Destination folder designator where to create the directory. Path or ID can be used.</param>
    /// <param name="scope">Optional space scope</param>
    /// <param name="failIfExists">If true, an existing directory raises a conflict exception</param>
    /// <param name="cancellationToken">Cancellation token to cancel the task</param>
    /// <returns>Retrieval result (transparent)</returns>
    /// <exception cref="ArgumentNullException"></exception>
    public async Task<RetrievalResult> CreateDirectory(
        String directoryName,
        MaterializedAssetDesignator designator,
        FSharpOption<String> scope,
        Boolean failIfExists,
        CancellationToken cancellationToken
    ) {

        if (directoryName == null)
            throw new ArgumentNullException(nameof(directoryName));

        var x = await connectionFactory(cancellationToken);

        // The destination must resolve before the create call; the resolved id is passed through
        // as the parent of the new directory.
        var destGuid = await ResolveAssetIdAsync(designator, scope, x, true, cancellationToken);
        var response = await x.ApiClient.CatalogCreateDirectory(x.ApiSession, this.ResolveSpaceName(x, scope), directoryName, destGuid, cancellationToken);

        if (response.IsError) {
            // A ConstraintException from the API is read as "already exists"; with failIfExists
            // false it is swallowed and the method reports success as if the directory had been
            // created.
            if (response.ErrorValue is ConstraintException) {
                if (failIfExists) {
                    throw new MorphApiConflictException($"Catalog item (name={directoryName}, destination path={designator}) already exists.");
                }
            } else {
                throw new Exception($"API Error: {response.ErrorValue?.Message}");
            }
        }

        return RetrievalResult.NewTransparent(Array.Empty<String>());
    }

    /// <summary>
    /// Moves a catalog directory into another parent directory
    /// </summary>
    /// <param name="oldPath">The designator of the directory to be moved</param>
    /// <param name="newPath">The designator of the target parent directory</param>
    /// <param name="failIfExists">If true, a conflict at the target raises an exception; otherwise it is ignored</param>
    /// <param name="ktr">Optional space scope</param>
    /// <param name="kts">Cancellation token to cancel the task</param>
    /// <returns>Task (asynchronous execution)</returns>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="Exception"></exception>
    /// <exception cref="MorphApiConflictException"></exception>
    public async Task<RetrievalResult> MoveCatalogDirectory(
        MaterializedAssetDesignator oldPath,
        MaterializedAssetDesignator newPath,
        Boolean failIfExists,
        FSharpOption<String> ktr,
        CancellationToken kts
    ) {

        if (oldPath == null)
            throw new ArgumentNullException(nameof(oldPath));

        var x = await connectionFactory(kts);

        // The target parent is resolved before the source lookup, so a bad target fails before the
        // source is checked.
        var parentId = await ResolveAssetIdAsync(newPath, ktr, x, true, kts);

        // The item is fetched without metadata and with throwIfMissing set, so a missing source
        // raises instead of returning null.
        var item = await LookupCatalogItemAsync(x, ktr, oldPath, false, true, kts);

        // The lookup above throws when the item is missing, so a null here cannot occur; this
        // check only rejects items that exist but are not directories.
        if (!(item is CatalogDirectory oldDir))
            throw new Exception($"Path '{oldPath}' points to something that is not a directory.");

        // When the target designator resolves to no id, a null parent is passed to the move call
        // rather than failing here.
        var newDir = parentId.HasValue ? new CatalogDirectory { Id = parentId.Value } : (CatalogDirectory) null;
        var response = await x.ApiClient.CatalogMoveDirectory(x.ApiSession, this.ResolveSpaceName(x, ktr), oldDir, newDir, kts);

        if (response.IsError) {
            // Same conflict rule as directory creation: a ConstraintException is either raised as
            // a conflict or ignored, and any other error is rethrown with the API message.
            if (response.ErrorValue is ConstraintException) {
                if (failIfExists) {
                    throw new MorphApiConflictException("Catalog item cannot be moved to the destination because it already exists.");
                } else {
                    return RetrievalResult.NewTransparent(Array.Empty<String>());
                }
            } else {
                throw new Exception($"API Error: {response.ErrorValue?.Message}");
            }
        }

        return RetrievalResult.NewTransparent(Array.Empty<String>());
    }

    /// <summary>
    /// Resolves asset into a catalog item info
    /// </summary>
    /// <param name="query">Resolve options</param>
    /// <param name="scope">Optional space scope</param>
    /// <param name="ct">Cancellation token to cancel the task</param>
    /// <returns>Result item info, if found</returns>
    public async Task<ResolveAssetResult> ResolveAsset(AssetResolveQuery query, FSharpOption<String> scope, CancellationToken ct) {

        var resolver = new AssetResolver {
            Query = query,
            Token = ct
        };
        // The connection and space name are resolved once and held on the resolver, so both
        // lookups in a fallback strategy share the same session and space.
        resolver.Connection = await connectionFactory(resolver.Token);
        resolver.ZoneName = this.ResolveSpaceName(resolver.Connection, scope);

        // Each strategy tries at most two lookups and stops at the first hit; a not-found result
        // always carries both the requested id and path, with a null path reported as an empty
        // string.
        if (resolver.Query.Strategy.IsPreferPathThenId) {

            var itemByPathIfFound = await resolver.ResolveByPath();
            if (itemByPathIfFound != null) {
                return ResolveAssetResult.NewFound(itemByPathIfFound);
            }

            var itemByIdIfFound = await resolver.ResolveById();
            return itemByIdIfFound == null
                ? ResolveAssetResult.NewNotFound(resolver.Query.AssetId, resolver.Query.AssetPath ?? string.Empty)
                : ResolveAssetResult.NewFound(itemByIdIfFound);

        } else if (resolver.Query.Strategy.IsIdOnly) {

            var itemByIdIfFound = await resolver.ResolveById();
            return itemByIdIfFound == null
                ? ResolveAssetResult.NewNotFound(resolver.Query.AssetId, resolver.Query.AssetPath ?? string.Empty)
                : ResolveAssetResult.NewFound(itemByIdIfFound);
        } else if (resolver.Query.Strategy.IsPathOnly) {

            var itemByPathIfFound = await resolver.ResolveByPath();
            return itemByPathIfFound == null
                ? ResolveAssetResult.NewNotFound(resolver.Query.AssetId, resolver.Query.AssetPath ?? string.Empty)
                : ResolveAssetResult.NewFound(itemByPathIfFound);
        } else {

            // This is the fallback for any strategy not matched above: id first, then path.
            var itemByIdIfFound = await resolver.ResolveById();
            if (itemByIdIfFound != null) {
                return ResolveAssetResult.NewFound(itemByIdIfFound);
            }

            var itemByPathIfFound = await resolver.ResolveByPath();
            return itemByPathIfFound == null
                ? ResolveAssetResult.NewNotFound(resolver.Query.AssetId, resolver.Query.AssetPath ?? string.Empty)
                : ResolveAssetResult.NewFound(itemByPathIfFound);
        }
    }
}
}
