/*
 * Resolves catalog references to directory IDs and downloads catalog file items, handing each
 * download stream to an ExportContext that turns it into a RetrievalResult. RetrieveAsync builds
 * that context, gets a connection from connectionFactory, queries the item while allowing only
 * File and ComputedFile result types, and then either runs a fresh computation or streams a stored
 * file. DelegateCache holds small projections that turn catalog fields, items, warnings and result
 * types into display values. DatasetQuery gathers warning messages and then either deserializes a
 * stream into dataset fields or has the driver write it to a named file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.DataServices;
using CatalogDataField = Morph.CSContracts.Catalog.Field;
using ComputedFileResult = Morph.CSContracts.Catalog.Results.ComputedFileResult;
using DatabaseQueryResult = Morph.CSContracts.Catalog.Results.DatabaseQueryResult;
using DatasetResult = Morph.CSContracts.Catalog.Results.DatasetResult;
using EnumUtil = Morph.CSContracts.Util.EnumUtil;
using FileResult = Morph.CSContracts.Catalog.Results.FileResult;
using StaticFileResultSource = Morph.CSContracts.Catalog.StaticFileResultSource;
using ComputedResultBase = Morph.CSContracts.Catalog.Results.ComputedResultBase;
using UrlResult = Morph.CSContracts.Catalog.Results.UrlResult;
using CatalogDirectory = Morph.CSContracts.Catalog.CatalogDirectory;
using CatalogItem = Morph.CSContracts.Catalog.CatalogItem;
using CatalogResultType = Morph.CSContracts.Catalog.CatalogResultType;
using ComputationWarning = Morph.CSContracts.Computations.ComputationWarning;
using Morph.DataDrivers.MorphServer;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;
using Exception = System.Exception;

namespace Morph.DataDrivers.Catalog
{
    /// <summary>
    /// Catalog driver
    /// </summary>
    public partial class CatalogDriver : 
        ICatalogServiceShim
    {
        /// <summary>
        /// Resolves the <see cref="MaterializedAssetDesignator"/> argument of several differenct
        /// public API methods to a matching catalog directory ID argument.
        /// </summary>
        /// <param name="connection">Active server connection</param>
        /// <param name="catalogPath">Specific path to a catalog directory or catalog item</param>
        /// <param name="defaultSpace">Default space used if the carrier of the <paramref name="catalogPath"/> parameter
        /// does not specifically provide a space.</param>
        /// <param name="errorOnNoMatch">
        /// Controls logic behavior when <paramref name="catalogPath"/> does not evaluate to an actual matching catalog directory.
        /// </param>
        /// <returns>
        /// Catalog directory ID or null (if no match) of a catalog directory identified
        /// by the <paramref name="catalogPath"/> parameter.
        /// </returns>
        private static async Task<Guid?> ResolveCatalogRefToCatalogDirectoryIdAsync(IServerConnection connection,
            MaterializedAssetDesignator? catalogPath,
            FSharpOption<string> defaultSpace,
            Boolean errorOnNoMatch,
            CancellationToken ct)
        {
            // Trivial case - the root directory:
            if (catalogPath == null || catalogPath.IsCatalogRootDirectory) return null;

            // An Id designator is returned without a server call, while a Path designator needs a
            // lookup; root and null were already turned into null above.
            switch (catalogPath)
            {
                // Trivial case - Id given as a parameter
                case MaterializedAssetDesignator.Id id:
                    // The ID is not checked against the server, so it comes back even if no such
                    // directory exists, whatever errorOnNoMatch says.
                    return id.itemId;

                // Resolution from a path:
                case MaterializedAssetDesignator.Path path:

                    // Some other sanity checks:
                    var catalogRefPath = path.itemPath;
                    // The path always gets a trailing platform separator, so on Windows
                    // "Reports\Sales" becomes "Reports\Sales\" before the lookup.
                    if (!catalogRefPath.EndsWith($"{Path.DirectorySeparatorChar}")) catalogRefPath = $"{catalogRefPath}{Path.DirectorySeparatorChar}";
                    // A path made only of slashes, such as "/" or "\\", trims to empty and
                    // resolves to null, the same result as the root directory.
                    if (String.IsNullOrWhiteSpace(catalogRefPath?.TrimEnd('\\','/'))) return null;

                    // Get the catalog directory ID from the API
                    var definiteSpace = defaultSpace.IsNone() ? connection.SpaceName : defaultSpace.Value;
                    // The space comes from defaultSpace when it is Some and from the connection
                    // otherwise.
                    var catalogGetResult = await connection.ApiClient.CatalogGetEntity(connection.ApiSession, definiteSpace, catalogRefPath, ct);
                    // An API error and a null entity both count as a miss. When errorOnNoMatch is
                    // false the method returns null, which callers cannot tell apart from the root
                    // directory result.
                    if (catalogGetResult.IsError || catalogGetResult.ResultValue == null)
                    {
                        // If we are expecting to insure a match, then always raise an exception:
                        if (errorOnNoMatch) throw new Exception($"Unable to match catalog directory path {catalogRefPath} while attempting to find a matching ID.");

                        // Otherwise, there is a high chance this is just a 'dummy' request, meant solely to insure
                        // that the indicated path exists - in such cases, it is the legitimate caller who will take 
                        // action depending on the value returned here.
                        return null;
                    }
                    // An entity that exists but is not a directory throws even when errorOnNoMatch
                    // is false, because only a true miss is forgiven.
                    if (catalogGetResult.ResultValue is not CatalogDirectory catDir) throw new Exception($"The catalog entity at path {catalogRefPath} was expected to be a directory, but is not.");
                    return catDir.Id;

                // Default case which is a throw of exception.
                default:
                    // This is reached only by designator subtypes other than Id and Path, since
                    // the root case returns before the switch.
                    throw new Exception($"Unexpected unknown {nameof(MaterializedAssetDesignator)} type {catalogPath.GetType().Name}");
            }
        }

        #region ICatalogServiceShim methods

        /// <inheritdoc cref="ICatalogServiceShim.RetrieveAsync"/>
        public async Task<RetrievalResult> RetrieveAsync(String itemPath,
            FSharpOption<String> fileName,
            KeyValuePair<String, String>[] parameters,
            FSharpFunc<String, Unit> reportProgress,
            FSharpOption<String> space,
            CancellationToken cancellationToken = default)
        {
            // collectedNames starts empty and is passed to QueryCatalogItemAsync, so the context
            // and the query share one list.
            var context = new ExportContext
            {
                optionalName = fileName,
                driver = this,
                cancel = cancellationToken,
                collectedNames = new List<String>()
            };

            // Get a connection
            var connection = await connectionFactory.Invoke(context.cancel);

            // Get item we should be retrieving
            var outputCatalogItem = await QueryCatalogItemAsync(connection, itemPath,
                new[] { CatalogResultType.File, CatalogResultType.ComputedFile },
                context.collectedNames, parameters, context.cancel);
            // The query was asked for File and ComputedFile types only, but the result is still
            // checked here and anything else falls to the throwing default.
            switch (outputCatalogItem.Result)
            {
                // Both cases share one block that branches again on type, because the two paths
                // open different download streams.
                case ComputedFileResult:
                case FileResult:

                    // Download the file - unfortunately, it is provided as a stream _within_ an object which
                    // also contains some other metadata, so we have to handle that.
                    if (outputCatalogItem.Result is ComputedFileResult)
                    {
                        // Perform 'fresh' computation:
                        var computation = await RunComputationAsync(connection, ResolveSpaceName(connection, space), parameters, outputCatalogItem,
                            FSharpOption<Dataset>.None, reportProgress, context.cancel);
                        // The download is keyed by the computation's item, not by the catalog
                        // item, so it returns the output of the run just made; the space is
                        // resolved the same way as for the computation.
                        var computedData = await connection.ApiClient.CatalogOpenComputedFileDownloadStreamingAsync(connection.ApiSession,
                            ResolveSpaceName(connection, space),
                            computation.GetComputationItem(),
                            context.cancel);
                        // Because the read is awaited inside the using block, the streaming result
                        // is disposed only after ReadContentAsync has finished with its Stream.
                        using (computedData)
                        {
                            // When the computation item is null, an empty warning array is passed
                            // so the context never gets null warnings.
                            return await context.ReadContentAsync(
                                computedData.Stream,
                                computation.GetComputationItem()?.Warnings ?? Array.Empty<ComputationWarning>(),
                                computation.GetSecondaryText(),
                                $"Computed file",
                                null,
                                "Computation result:");
                        }
                    }
                    else
                    {
                        // Perform 'static request'
                        var fileResult = outputCatalogItem.Result as FileResult;

                        // Tweak messages, just to improve the UX
                        var fileNameTitlePart = (fileResult!.Source == StaticFileResultSource.Persisted) ? $"Persisted file" : $"Computed file";

                        // Actual read:
                        var serverData = await connection.ApiClient.CatalogOpenStaticFileDownloadStreamingAsync(connection.ApiSession,
                            ResolveSpaceName(connection, space),
                            outputCatalogItem,
                            context.cancel);
                        // The same disposal rule holds here: the awaited read finishes before
                        // serverData is released.
                        using (serverData)
                        {
                            // A static file has no computation warnings. Its title is "Persisted
                            // file" only when Source is Persisted and "Computed file" for any
                            // other source.
                            return await context.ReadContentAsync(
                                serverData.Stream,
                                Array.Empty<ComputationWarning>(),
                                fileResult.FilePath,
                                fileNameTitlePart,
                                fileResult.ConnectorName,
                                $"Linked to catalog item");
                        }
                    }

                // The message uses the enum's description rather than its raw name, matching how
                // result types are shown elsewhere.
                default:
                    throw new Exception($"File download source catalog data is expected to point to a file or other downloadable source, but '{outputCatalogItem.Name}' has result type {EnumUtil.GetEnumDescription(outputCatalogItem.ResultType)}");
            }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// The instance methods are the projections and Instance is a single shared object to bind
        /// them to; the static Func fields are slots for delegates of matching shapes.
        /// </summary>
        private sealed class DelegateCache
        {
            public static Func<CatalogDataField, object> FieldNameSelector;
            public static Func<CatalogDataField, object> FieldDescriptionSelector;
            public static Func<CatalogDataField, object> FieldIsOptionalSelector;
            public static Func<CatalogDataField, object> FieldDataTypeSelector;
            public static Func<CatalogDataField, object> FieldDataRoleSelector;
            public static Func<(string, string, bool), string> FirstItemSelector;
            public static Func<CatalogDirectory, object> FullPathSelector;
            public static Func<CatalogItem, object> ParentPathSelector;
            public static Func<CatalogItem, object> ItemNameSelector;
            public static Func<CatalogItem, object> ResultTypeSelector;
            public static Func<CatalogItem, object> LastEditedSelector;
            public static Func<CatalogItem, object> ResultSourceSelector;
            public static Func<CatalogItem, object> ParameterNamesSelector;
            public static Func<CatalogItem, object> QueryConnectorSelector;
            public static Func<CatalogItem, object> ItemDescriptionSelector;
            public static Func<CatalogItem, object> ItemLongDescriptionSelector;
            public static Func<ComputationWarning, string> WarningMessageSelector;
            public static Func<ComputationWarning, string> WarningTextSelector;
            public static Func<ComputationWarning, string> WarningDetailSelector;
            public static Func<CatalogResultType, string> ResultTypeLabelSelector;

            public static readonly DelegateCache Instance = new DelegateCache();

            internal object SelectFieldName(CatalogDataField field) => field.FieldName;

            internal object SelectFieldDescription(CatalogDataField field) => field.Description;

            internal object SelectFieldIsOptional(CatalogDataField field) => field.IsOptional;

            /// <summary>
            /// Enums are rendered with ToString, which gives the member name, unlike result types,
            /// which use EnumUtil descriptions.
            /// </summary>
            internal object SelectFieldDataType(CatalogDataField field) => field.DataType.ToString();

            internal object SelectFieldDataRole(CatalogDataField field) => field.DataRole.ToString();

            internal string SelectFirstItem((string, string, bool) tuple) => tuple.Item1;

            internal object SelectFullPath(CatalogDirectory directory) => directory.FullPath;

            /// <summary>
            /// Only trailing backslashes are trimmed, so "Reports\Sales\" becomes "Reports\Sales",
            /// while a forward slash stays and a null path gives null.
            /// </summary>
            internal object SelectParentPath(CatalogItem item) => item.ParentDirectoryPathTrimmed?.TrimEnd('\\');

            internal object SelectItemName(CatalogItem item) => item.Name;

            internal object SelectResultType(CatalogItem item) => EnumUtil.GetEnumDescription(item.ResultType);

            internal object SelectLastEdited(CatalogItem item) => item.LastEdited;

            /// <summary>
            /// The cases are checked in order and the first match wins, so any ComputedResultBase
            /// reports its project path even if it would also match a later case. A null or
            /// unlisted result gives null.
            /// </summary>
            internal object SelectResultSource(CatalogItem item)
            {
                switch (item.Result)
                {
                    case ComputedResultBase computed:
                        return computed.ProjectPath;
                    case DatabaseQueryResult query:
                        return query.Query.Model.TableName;
                    case DatasetResult dataset:
                        return dataset.FilePath;
                    case FileResult file:
                        return file.FilePath;
                    case UrlResult url:
                        return url.Url;
                    default:
                        return null;
                }
            }

            /// <summary>
            /// An item with no parameter names gives an empty string; otherwise the names are
            /// joined with the separator literal between them.
            /// </summary>
            internal object SelectParameterNames(CatalogItem item) => String.Join("<separator>", item.ParameterNames);

            /// <summary>
            /// This gives null for any result that is not a database query, and also for a query
            /// with no connector definition.
            /// </summary>
            internal object SelectQueryConnector(CatalogItem item) =>
                item.Result is DatabaseQueryResult query ? query.Query.DataConnectorDefinition?.Name : null;

            internal object SelectItemDescription(CatalogItem item) => item.Description;

            internal object SelectItemLongDescription(CatalogItem item) => item.LongDescription;

            /// <summary>
            /// All three warning selectors return the warning's Message.
            /// </summary>
            internal string SelectWarningMessage(ComputationWarning warning) => warning.Message;

            internal string SelectWarningText(ComputationWarning warning) => warning.Message;

            internal string SelectWarningDetail(ComputationWarning warning) => warning.Message;
        }

        /// <summary>
        /// The caller fills every field before calling ReadDatasetAsync; Messages must already be a
        /// list because it is appended to without a check.
        /// </summary>
        private sealed class DatasetQuery
        {
            public List<String> Messages;
            public FSharpOption<String> FileNameOption;
            public CatalogDriver Driver;
            public CancellationToken CancelToken;

            internal async Task<RetrievalResult> ReadDatasetAsync(Stream stream, ComputationWarning[] warnings)
            {
                // Warning messages are added before the branch, so both the dataset and the file
                // result carry them, after any messages already in the list.
                Messages.AddRange(warnings.Select(warning => warning.Message));
                if (FileNameOption.IsNone())
                {
                    // With no file name, the whole stream is deserialized into dataset fields and
                    // returned inline along with the collected messages.
                    return RetrievalResult.NewDataset(Driver.hibcDeserializer.ReadFromStream(stream, CancelToken).ToDataFields(), Messages.ToArray());
                }

                var fileName = FileNameOption.Value;
                // The suffix check ignores case, so a name already ending in the suffix in other
                // letter case is kept as it is; a Some holding null skips the check and is passed
                // on unchanged.
                if (fileName != null && !fileName.EndsWith("<extension>", StringComparison.OrdinalIgnoreCase))
                {
                    fileName += "<extension>";
                }
                // The stream goes to a file rather than into the result, so the returned value
                // carries only the messages.
                await Driver.ReadTextAsync(fileName, stream, CancelToken);
                return RetrievalResult.NewTransparent(Messages.ToArray());
            }
        }

        #endregion
    }
}
