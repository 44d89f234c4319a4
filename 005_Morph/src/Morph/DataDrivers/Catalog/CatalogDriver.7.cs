/*
 * Carries out catalog asset operations against the server: clearing or removing dataset fields,
 * deleting an asset, renaming a directory, handing file content to ReadTextAsync and listing child
 * directories. All but UploadFiles open a connection through connectionFactory on each call. They
 * then locate the target with LookupCatalogItemAsync or ResolveAssetIdAsync, and call the
 * connection's ApiClient with its ApiSession and the space name from ResolveSpaceName. API errors
 * become exceptions. In the delete and rename paths, a throwException flag can suppress some
 * failures, in which case the call returns an empty transparent result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Encodings.Web;
using System.Collections.Concurrent;
using System.Data.Odbc;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Connections;
using Morph.CSContracts.Driver;
using Morph.CSContracts.Computations;
using Morph.CSContracts.Computations.Steps;
using Morph.CSContracts.Catalog;
using Morph.FSContracts;
using Morph.FSContracts.Connections;
using Morph.DataDrivers.MorphServer;
using Morph.DataDrivers.Filesystem;
using Morph.DataDrivers.Authority;
using Morph.Server.Sdk.Helpers;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.ApiClient;
using Morph.Server.Sdk.Exceptions;
using Morph.FSContracts.Catalog;
using Morph.Server.Sdk.ErrorHandling;
using Morph.DataDrivers.EmbedGateway;
using Microsoft.Win32.SafeHandles;

namespace Morph.DataDrivers.Catalog;

/// <summary>
/// Catalog driver implementation.
/// </summary>
public partial class CatalogDriver : ICatalogServiceShim
{
    // Handling asset -------------------------------------------------------

    /// <summary>
    /// Updates catalog asset metadata and properties for a specific asset.
    /// </summary>
    /// <param name="assetDesignator">Target asset identifier.</param>
    /// <param name="connectionAliasNotNull">Connection alias to use, if the driver requires one.</param>
    /// <param name="removeFields">Field names to remove.</param>
    /// <param name="cancellationToken">Token for cancelling the operation.</param>
    public async Task<RetrievalResult> UpdateAssetMetadataAsync(
        MaterializedAssetDesignator assetDesignator,
        FSharpOption<string> connectionAliasNotNull,
        FSharpOption<string[]> removeFields,
        CancellationToken cancellationToken)
    {
        // The argument is checked before a connection is opened, so a null designator costs no
        // server round trip.
        if (assetDesignator == null)
            throw new ArgumentNullException(nameof(assetDesignator));

        // Each call gets its own connection; its ApiClient and ApiSession are used for every
        // request that follows in this method.
        var connection = await connectionFactory.Invoke(cancellationToken);
        
        // The lookup can return any catalog item kind, but only a CatalogItem (dataset) passes the
        // check below; directories and other kinds are rejected with an exception.
        var itemBase = await LookupCatalogItemAsync(connection, connectionAliasNotNull, assetDesignator, true, true, cancellationToken);
        if (itemBase is not CatalogItem item)
            throw new Exception($"Asset {assetDesignator} is not a dataset and can't be updated. Only datasets are supported for updating metadata.");

        // An absent removeFields means every field is cleared, not that nothing is removed.
        if (Microsoft.FSharp.Core.OptionModule.IsNone(removeFields))
        {
            item.Fields.Clear();
        }
        else
        {
            foreach (var field in removeFields.Value)
            {
                // Names match case-insensitively and only the first match per name is removed, so
                // removeFields ["price"] drops a field named "Price". Names that match nothing are
                // skipped without error.
                var f = item.Fields.FirstOrDefault(x => string.Equals(x.FieldName, field, StringComparison.OrdinalIgnoreCase));
                if (f != null)
                    item.Fields.Remove(f);
            }
        }

        // The field removals above only change the local item; nothing reaches the server until
        // this call sends the whole modified item back.
        var resultUpdate = await connection.ApiClient.CatalogUpdateItem(connection.ApiSession, ResolveSpaceName(connection, connectionAliasNotNull), item, cancellationToken);
        if (resultUpdate.IsError)
            throw new Exception("Failed to update dataset: " + resultUpdate.ErrorValue?.Message);

        // Success yields a transparent result with no warnings.
        return RetrievalResult.NewTransparent([]);
    }

    /// <summary>
    /// Deletes a catalog directory.
    /// </summary>
    /// <param name="assetDesignator">Target asset identifier.</param>
    /// <param name="connectionAliasNotNull">Connection alias to use, if the driver requires one.</param>
    /// <param name="throwException">Flag indicating whether to throw an exception if the asset does not exist or if the deletion fails; if false, the method will ignore errors and return an empty result.</param>
    /// <param name="cancellationToken">Token for cancelling the operation.</param>
    public async Task<RetrievalResult> DeleteAssetAsync(
        MaterializedAssetDesignator assetDesignator,
        FSharpOption<string> connectionAliasNotNull,
        bool throwException,
        CancellationToken cancellationToken)
    {
        if (assetDesignator == null)
            throw new ArgumentNullException(nameof(assetDesignator));

        var connection = await connectionFactory.Invoke(cancellationToken);

        // The throwException flag is passed through to the resolver as well, which may therefore
        // throw on its own. A null id is treated as "asset not found".
        var itemId = await ResolveAssetIdAsync(assetDesignator, connectionAliasNotNull, connection, throwException, cancellationToken);
        if (itemId is null)
        {
            // With throwException false, a missing asset counts as nothing to delete and returns
            // quietly.
            if (!throwException)
                return RetrievalResult.NewTransparent([]);
            throw new Exception($"Asset '{assetDesignator}' does not exist, and cannot be deleted.");
        }

        // The resolved id is always sent to the directory delete endpoint, whatever kind of asset
        // the designator names.
        var result = await connection.ApiClient.CatalogDeleteDirectory(connection.ApiSession, ResolveSpaceName(connection, connectionAliasNotNull), itemId.Value, cancellationToken);
        // When throwException is false, any server error is ignored and the method returns the
        // same empty result as on success.
        if (result.IsError && throwException)
        {
            // This server error code is mapped to a message telling the user that the app is in
            // use by a design session or a running execution.
            if (result.ErrorValue is MorphClientGeneralException generalException && generalException.Code == "App_cannot_be_deleted")
                throw new Exception($"App '{assetDesignator}' is open in a design session or being executed, and cannot be deleted.");
            else
                throw new Exception("Failed to delete item: " + result.ErrorValue?.Message);
        }

        return RetrievalResult.NewTransparent([]);
    }

    /// <summary>
    /// Renames a catalog directory.
    /// </summary>
    public async Task<RetrievalResult> RenameAssetAsync(
        MaterializedAssetDesignator assetDesignator,
        FSharpOption<string> connectionAliasNotNull,
        string newName,
        bool throwException,
        CancellationToken cancellationToken)
    {
        if (assetDesignator == null)
            throw new ArgumentNullException(nameof(assetDesignator));

        var connection = await connectionFactory.Invoke(cancellationToken);

        // Unlike the update path, anything that is not a CatalogDirectory throws here, regardless
        // of throwException.
        var item = await LookupCatalogItemAsync(connection, connectionAliasNotNull, assetDesignator, false, true, cancellationToken);
        if (item is not CatalogDirectory folder)
            throw new Exception($"Asset {assetDesignator} is not a directory and can't be renamed. Only directories are supported for renaming.");
        
        var result = await connection.ApiClient.CatalogRenameDirectory(connection.ApiSession, ResolveSpaceName(connection, connectionAliasNotNull), folder.Id, newName, cancellationToken);
        if (result.IsError)
        {
            // Only a ConstraintException, treated as a name clash, is governed by throwException;
            // any other rename error always throws.
            if (result.ErrorValue is System.Data.ConstraintException)
            {
                if (throwException)
                    throw new Server.Sdk.Exceptions.MorphApiConflictException("The directory name '" + newName + "' is already taken.");
                return RetrievalResult.NewTransparent([]);
            }
            else
            {
                throw new Exception($"Failed to rename directory " + result.ErrorValue?.Message);
            }
        }
        return RetrievalResult.NewTransparent([]);
    }

    /// <summary>
    /// Uploads a file to the catalog asset or folder.
    /// </summary>
    public async Task<RetrievalResult> UploadFiles(
        MaterializedAssetDesignator catalogDestination,
        FSharpOption<string> connectionAliasNotNull,
        FSharpOption<string> sourceFilePath,
        FSharpOption<Stream> sourceFile,
        string fileDateUtc,
        string fileSizeBytes,
        ComputationWarning[] cacheWarnings,
        CancellationToken cancellationToken)
    {
        var warningsFiles = new List<string>();

        // The behaviour depends on sourceFilePath rather than on the stream. Without a path it
        // returns a one-row dataset of destination, date, size and file name. With a path it
        // passes the path and stream to ReadTextAsync.
        async Task<RetrievalResult> singleFile(Stream stream, ComputationWarning[] warnings, string destinationAsset, string dateUtc, string sizeBytes, string fname)
        {
            if (OptionExt.IsNone(sourceFilePath))
                return RetrievalResult.SingleRowDataset(
                    [
                        ("DestinationAsset", Cell.New(destinationAsset)),
                        ("FileDateUtc", Cell.New(dateUtc)),
                        ("FileSize", Cell.New(sizeBytes)),
                        ("FileName", Cell.New(fname))
                    ],
                    warningsFiles.ToArray());
            else
            {
                await ReadTextAsync(sourceFilePath.Value, stream, cancellationToken);
                return RetrievalResult.NewTransparent(warningsFiles.ToArray());
            }
        };
        // With a path, the helper receives an empty MemoryStream and uses the path as the file
        // name.
        if (OptionExt.IsSome(sourceFilePath))
            await singleFile(new MemoryStream(Array.Empty<byte>()), cacheWarnings, catalogDestination.ToString(), fileDateUtc, fileSizeBytes, sourceFilePath.Value);
        
        // With a stream, the file name recorded is the destination designator's string form. If
        // both options are set, both calls run in order.
        if (OptionExt.IsSome(sourceFile))
            await singleFile(sourceFile.Value, cacheWarnings, catalogDestination.ToString(), fileDateUtc, fileSizeBytes, catalogDestination.ToString());

        // The helper results are not returned; the caller gets an empty transparent result in
        // every case.
        return RetrievalResult.NewTransparent([]);
    }

    /// <summary>
    /// Retrieves the directories contained in a catalog directory.
    /// </summary>
    /// <param name="assetDesignator">Catalog directory designator.</param>
    /// <param name="connectionAliasNotNull">Connection alias to use, if the driver requires one.</param>
    /// <param name="cancellationToken">Token for cancelling the operation.</param>
    public async Task<RetrievalResult> ListDirectoriesAsync(MaterializedAssetDesignator assetDesignator, FSharpOption<string> connectionAliasNotNull, CancellationToken cancellationToken)
    {
        var connection = await connectionFactory.Invoke(cancellationToken);

        // Passing true makes a missing parent directory surface as a resolver error instead of an
        // empty listing.
        var parentDirectoryId = await ResolveAssetIdAsync(assetDesignator, connectionAliasNotNull, connection, true, cancellationToken);

        var items = await FetchChildItemsAsync(connection, ResolveSpaceName(connection, connectionAliasNotNull), parentDirectoryId, cancellationToken);

        // Only CatalogDirectory children are kept, and each becomes a row whose ID column holds
        // the full path. For example, a parent with two subfolders and one dataset yields two
        // rows.
        return RetrievalResult.NewDataset(
            new CatalogItemDatasetMapper<CatalogDirectory>([
                (Constants.IDColumn, a => a.FullPath)
            ]).Map(
                items.OfType<CatalogDirectory>()),
            []);
    }
}
