/*
 * Runs catalog operations for an agent by sending each one as an RPC to the dispatcher, through a
 * catalog-operations controller proxy taken from a pool. Every operation takes the space name from
 * an F# option and fails before any RPC if it is absent; listing and value reads turn the returned
 * DTOs into datasets, while most write operations return a transparent result with no warnings.
 * Dataset retrieval is the involved path. An optional input dataset is first put into a local
 * exchange store to get a ticket. The reply is then either a local file path or a result id that
 * is downloaded as a stream over the fast-line service. Either way the data is written atomically
 * to an output file or deserialized into fields. The three injected services are held in read-only
 * fields and no other state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCModels.CatalogOperations;
using Morph.AgentContracts.RPCModels.CatalogOperations.ResultDtos;
using Morph.Agent.FastLine;
using Morph.Agent.ServicesProxy;
using Morph.Server.BusinessLogic.Services.DatasetExchange;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Catalog;
using Morph.DataDrivers.Hibc;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;
using Morph.FSContracts.RunEnvironments;
using ProtoBuf.Grpc;
using File = System.IO.File;
using CatalogFieldDto = Morph.AgentContracts.RPCModels.CatalogOperations.CatalogFieldDto;
using CatalogAddOrUpdateFieldsRpcRequestDto = Morph.AgentContracts.RPCModels.CatalogOperations.CatalogAddOrUpdateFieldsRpcRequestDto;
using CatalogDeleteFieldsRpcRequestDto = Morph.AgentContracts.RPCModels.CatalogOperations.CatalogDeleteFieldsRpcRequestDto;
using CatalogDeleteItemRpcRequestDto = Morph.AgentContracts.RPCModels.CatalogOperations.CatalogDeleteItemRpcRequestDto;
using CatalogDirectoryDto = Morph.AgentContracts.RPCModels.CatalogOperations.CatalogDirectoryDto;
using CatalogListItemsRpcRequestDto = Morph.AgentContracts.RPCModels.CatalogOperations.CatalogListItemsRpcRequestDto;
using CatalogMetricValueDto = Morph.AgentContracts.RPCModels.CatalogOperations.CatalogMetricValueDto;
using CatalogRenameItemRpcRequestDto = Morph.AgentContracts.RPCModels.CatalogOperations.CatalogRenameItemRpcRequestDto;
using CatalogResolveAssetRpcRequestDto = Morph.AgentContracts.RPCModels.CatalogOperations.CatalogResolveAssetRpcRequestDto;
using CatalogResolveAssetStrategyRpcDto = Morph.AgentContracts.RPCModels.CatalogOperations.CatalogResolveAssetStrategyRpcDto;
using CatalogResolveAssetRpcResponseDto = Morph.AgentContracts.RPCModels.CatalogOperations.ResultDtos.CatalogResolveAssetRpcResponseDto;
using CatalogResolveAssetResolvedByRpcDto = Morph.AgentContracts.RPCModels.CatalogOperations.ResultDtos.CatalogResolveAssetResolvedByRpcDto;
using CatalogRetrieveDatasetItemRpcRequestDto = Morph.AgentContracts.RPCModels.CatalogOperations.CatalogRetrieveDatasetItemRpcRequestDto;
using CatalogRetrieveFileItemRpcRequestDto = Morph.AgentContracts.RPCModels.CatalogOperations.CatalogRetrieveFileItemRpcRequestDto;
using CatalogRetrieveUrlItemRpcRequestDto = Morph.AgentContracts.RPCModels.CatalogOperations.CatalogRetrieveUrlItemRpcRequestDto;
using CatalogResultDatasetDownloadRequestDto = Morph.AgentContracts.RPCModels.CatalogResultDatasetDownloadRequestDto;
using CatalogSetMetricValueRpcRequestDto = Morph.AgentContracts.RPCModels.CatalogOperations.CatalogSetMetricValueRpcRequestDto;
using CatalogSetStateValueRpcRequestDto = Morph.AgentContracts.RPCModels.CatalogOperations.CatalogSetStateValueRpcRequestDto;
using CatalogStateValueDto = Morph.AgentContracts.RPCModels.CatalogOperations.CatalogStateValueDto;

namespace Morph.Agent.Services
{
    /// <summary>
    /// Most public methods share one shape: take the space name, build a request DTO, get a
    /// controller proxy from the pool, await the call, and wrap the reply in a RetrievalResult.
    /// ResolveAsset differs and returns a ResolveAssetResult.
    /// </summary>
    class AgentCatalogServiceShim : ICatalogServiceShim
    {
        /// <summary>
        /// Source of the controller proxy. Each method calls Get anew for every operation instead
        /// of keeping a proxy.
        /// </summary>
        private readonly IDispatcherRPCServicesProxyPool agentDispatcherRpcClientsPool;
        /// <summary>
        /// Used only by RetrieveDatasetItem, to download a computed dataset result as a stream
        /// together with its metadata.
        /// </summary>
        private readonly IDispatcherFastLineService dispatcherFastLineService;
        /// <summary>
        /// Used only by UploadInputDatasetAsync, to store an input dataset locally so the
        /// dispatcher can refer to it by a ticket string.
        /// </summary>
        private readonly IAgentLocalDatasetExchangeStore agentLocalDatasetExchangeStore;

        /// <summary>
        /// Stores the dependencies without null checks, so a null service only fails when the first
        /// method that uses it runs.
        /// </summary>
        public AgentCatalogServiceShim(
            IDispatcherRPCServicesProxyPool agentDispatcherRpcClientsPool,
            IDispatcherFastLineService dispatcherFastLineService,
            IAgentLocalDatasetExchangeStore agentLocalDatasetExchangeStore)
        {
            this.agentDispatcherRpcClientsPool = agentDispatcherRpcClientsPool;
            this.dispatcherFastLineService = dispatcherFastLineService;
            this.agentLocalDatasetExchangeStore = agentLocalDatasetExchangeStore;
        }

        /// <summary>
        /// Adds the ".dset" extension unless the path already ends with it, ignoring case. For
        /// example "out/sales" becomes "out/sales.dset" while "out/sales.DSET" stays as it is. A
        /// null or blank path comes back unchanged so the caller's own validation reports it.
        /// </summary>
        static string ConformDsetPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return path;

            return path.EndsWith(".dset", StringComparison.OrdinalIgnoreCase) ? path : path + ".dset";
        }

        /// <summary>
        /// Copies the stream into a temporary file in the target's folder and only then hands it to
        /// the replace step. The target name is therefore not touched until the whole copy has
        /// finished. On any failure, cancellation included, the temp file is removed and the
        /// exception is rethrown.
        /// </summary>
        static async Task WriteStreamToFileAtomically(Stream source, string outputPath, CancellationToken token)
        {
            ArgumentNullException.ThrowIfNull(source);

            if (string.IsNullOrWhiteSpace(outputPath))
                throw new ArgumentException("Output file path not specified.", nameof(outputPath));

            // Resolving to a full path first matters for bare names such as "result.dset".
            // GetDirectoryName of that relative name is empty, whereas the full path yields the
            // current directory.
            var fullOutputPath = Path.GetFullPath(outputPath);
            var outputDir = Path.GetDirectoryName(fullOutputPath);
            // GetDirectoryName returns null for a root path such as "C:\", so a target there is
            // rejected here.
            if (string.IsNullOrWhiteSpace(outputDir))
                throw new Exception("Output directory is invalid.");

            // allowCreate lets a missing output folder be created instead of failing.
            FileSystemUtil.CheckFolder(outputDir, allowCreate: true);

            // The temp file lives in the same folder as the target, so the final replace stays
            // within one directory and one volume.
            var tempFilePath = FileSystemUtil.GetRandomTempFileNameInFolder(outputDir);
            try
            {
                // FileShare.None keeps other opens out while writing. The using block closes the
                // temp stream before the replace step needs the file.
                await using (var tempStream = File.Open(tempFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // 81920 bytes is the usual CopyToAsync buffer size. The token lets a long copy
                    // be cancelled, and cancellation then goes through the cleanup below.
                    await source.CopyToAsync(tempStream, 81920, token).ConfigureAwait(false);
                }

                // Overwrite means an existing file at the target path is replaced rather than kept
                // or renamed.
                await FileSystemUtil.ReplaceTargetFileWithTempFileAsync(
                    fullOutputPath,
                    tempFilePath,
                    FileExistsOptionWithRename.Overwrite,
                    token);
            }
            catch
            {
                // Cleanup runs for failures in the copy and in the replace. The bare throw keeps
                // the original exception and its stack trace.
                FileSystemUtil.DeleteTempFileIfExists(tempFilePath);
                throw;
            }
        }

        /// <summary>
        /// Stream from the fast-line download can't be handed to the HIBC deserializer directly, so
        /// it is first made seekable. The estimated size from the download metadata is passed
        /// along, and it may be null. The seekable wrapper is disposed when this method returns,
        /// after the fields have been read.
        /// </summary>
        static async Task<Field[]> ReadDatasetFieldsFromNonSeekableStreamAsync(
            Stream source,
            long? estimatedSize,
            CancellationToken token)
        {
            await using var seekableStream = await SeekableStreamStorage.MakeSeekableAsync(source, estimatedSize, token).ConfigureAwait(false);
            var deserializer = HIBCDeserializer.CreateForNotEncodedDataset();
            return deserializer.ReadFromStream(seekableStream.Stream, token).ToDataFields();
        }

        /// <summary>
        /// Asks the dispatcher to evaluate a URL item and turns the scalar reply into a one-row
        /// dataset with "URL" and "Item type" columns. A reply of any other kind throws. Missing
        /// warnings become an empty array.
        /// </summary>
        public async Task<RetrievalResult> RetrieveUrlItem(
            FSharpOption<string> spaceName,
            string itemPath,
            KeyValuePair<string, string>[] parameters,
            FSharpFunc<string, Unit> statusNotify,
            CancellationToken token)
        {
            // Throws with this message when the option is None, before any request is built.
            var space = spaceName.ValueOrThrowException("Server-side execution requires a well-formed space name");
            var request = new CatalogRetrieveUrlItemRpcRequestDto
            {
                SpaceName = space,
                ItemPath = itemPath,
                Parameters = parameters,
            };

            var result = await agentDispatcherRpcClientsPool
                .Get<IAgentCatalogOperationsRPCController>()
                .RetrieveUrlItem(request)
                .ConfigureAwait(false);

            // Only a scalar reply is valid for URL items. Any other reply type, or null, is
            // rejected.
            if (result is not RetrieveItemScalarResultDto scalarResult)
                throw new Exception("Unexpected result type while retrieving URL item");

            return RetrievalResult.SingleRowDataset(
                [
                    ("URL", Cell.New(scalarResult.Value)),
                    ("Item type", Cell.New(scalarResult.Entity.CanBeComputed ? "Computed" : "Static")),
                ],
                scalarResult.Warnings ?? Array.Empty<string>());
        }

        /// <summary>
        /// Same flow as RetrieveUrlItem, but the optional output path goes to the dispatcher in the
        /// request and nothing is written locally here. The row has four columns, and the connector
        /// columns are fixed to "Server link" and an empty cell.
        /// </summary>
        public async Task<RetrievalResult> RetrieveFileItem(
            FSharpOption<string> spaceName,
            string itemPath,
            FSharpOption<string> outputFilePath,
            KeyValuePair<string, string>[] parameters,
            FSharpFunc<string, Unit> statusNotify,
            CancellationToken token)
        {
            var space = spaceName.ValueOrThrowException("Server-side execution requires a well-formed space name");
            var request = new CatalogRetrieveFileItemRpcRequestDto
            {
                SpaceName = space,
                ItemPath = itemPath,
                Parameters = parameters,
                OutputFilePath = outputFilePath.IsSome() ? outputFilePath.Value : null,
            };

            var result = await agentDispatcherRpcClientsPool
                .Get<IAgentCatalogOperationsRPCController>()
                .RetrieveFileItem(request)
                .ConfigureAwait(false);

            if (result is not RetrieveItemScalarResultDto scalarResult)
                throw new Exception("Unexpected result type while retrieving file item");

            return RetrievalResult.SingleRowDataset(
                [
                    ("Relative path", Cell.New(scalarResult.Value)),
                    ("Connector type", Cell.New("Server link")),
                    ("Connector name", Cell.Nothing),
                    ("Item type", Cell.New(scalarResult.Entity.CanBeComputed ? "Computed" : "Static")),
                ],
                scalarResult.Warnings ?? Array.Empty<string>());
        }

        /// <summary>
        /// Retrieves a dataset item and handles three reply shapes. A scalar reply is a local file
        /// path. A dataset reply is a result id to download. A transparent reply carries warnings
        /// only. With an output path the data is written to that file and a transparent result is
        /// returned; without one it is deserialized and returned as fields.
        /// </summary>
        public async Task<RetrievalResult> RetrieveDatasetItem(
            FSharpOption<string> spaceName,
            string itemPath,
            FSharpOption<string> outputFilePath,
            KeyValuePair<string, string>[] parameters,
            FSharpOption<Dataset> inputDataset,
            FSharpOption<InitiatorContextDescriptor> initiatorContextDescriptor,
            FSharpFunc<string, Unit> statusNotify,
            CancellationToken token)
        {
            var space = spaceName.ValueOrThrowException("Well-formed space name is required");
            // Must run before the request is built, because the ticket goes into it. When there is
            // no input dataset the ticket is null.
            var uploadedInputDatasetTicket = await UploadInputDatasetAsync(inputDataset, space, token).ConfigureAwait(false);
            var request = new CatalogRetrieveDatasetItemRpcRequestDto
            {
                SpaceName = space,
                ItemPath = itemPath,
                Parameters = parameters,
                OutputFilePath = outputFilePath.IsSome() ? outputFilePath.Value : null,
                InputDatasetTicket = uploadedInputDatasetTicket,
            };

            var result = await agentDispatcherRpcClientsPool
                .Get<IAgentCatalogOperationsRPCController>()
                .RetrieveDatasetItem(request)
                .ConfigureAwait(false);

            switch (result)
            {
                // Scalar reply: the value is a dataset file path on this machine. It must be
                // non-blank and exist, or the call throws.
                case RetrieveItemScalarResultDto scalarResult:
                {
                    var path = scalarResult.Value;
                    if (string.IsNullOrWhiteSpace(path))
                        throw new Exception("Invalid dataset file path");
                    if (!File.Exists(path))
                        throw new Exception($"Dataset file not found: {path}");

                    var warnings = scalarResult.Warnings ?? Array.Empty<string>();

                    // In this branch the output path is used as given, with no ".dset" added,
                    // unlike the downloaded-result branch below.
                    if (outputFilePath.IsSome())
                    {
                        // The `await using` inside the if block closes the source file when that
                        // block exits, after the atomic write has finished.
                        await using var outputSource = File.OpenRead(path);
                        await WriteStreamToFileAtomically(outputSource, outputFilePath.Value, token).ConfigureAwait(false);
                        return RetrievalResult.NewTransparent(warnings);
                    }

                    // A local file is already seekable, so it goes straight to the deserializer
                    // without the buffering helper.
                    await using var source = File.OpenRead(path);
                    var deserializer = HIBCDeserializer.CreateForNotEncodedDataset();
                    var fields = deserializer.ReadFromStream(source, token).ToDataFields();
                    return RetrievalResult.NewDataset(fields, warnings);
                }
                // Dataset reply: the result stays on the dispatcher under ResultId and is pulled
                // as a stream over the fast line.
                case RetrieveItemDatasetResultDto datasetResult:
                {
                    var warnings = datasetResult.Warnings ?? Array.Empty<string>();
                    var downloadRequest = new CatalogResultDatasetDownloadRequestDto
                    {
                        SpaceName = space,
                        ResultId = datasetResult.ResultId,
                        InitiatorContextDescriptor = initiatorContextDescriptor.IsSome()
                            ? initiatorContextDescriptor.Value.Serialize()
                            : null,
                    };

                    var (downloadMetadata, sourceStream) = await dispatcherFastLineService
                        .DownloadCatalogResultDatasetAsync(downloadRequest, token)
                        .ConfigureAwait(false);

                    // Ownership of the stream is taken before the not-found check, so the stream
                    // is disposed even when that check throws.
                    await using var source = sourceStream;
                    // The dispatcher's own error message is preferred. The generic
                    // expired-or-deleted text is used only when that message is blank.
                    if (downloadMetadata.IsNotFound)
                        throw new Exception(string.IsNullOrWhiteSpace(downloadMetadata.ErrorMessage)
                            ? "Computation result was not found in result manager. It may have expired or may be deleted."
                            : downloadMetadata.ErrorMessage);

                    if (outputFilePath.IsSome())
                    {
                        // Downloaded results always get the ".dset" extension. For example, a
                        // requested "out/report" is saved as "out/report.dset".
                        var outputPath = ConformDsetPath(outputFilePath.Value);
                        await WriteStreamToFileAtomically(source, outputPath, token).ConfigureAwait(false);
                        return RetrievalResult.NewTransparent(warnings);
                    }

                    // The download stream is treated as non-seekable, so it goes through the
                    // buffering helper before deserialization.
                    var fields = await ReadDatasetFieldsFromNonSeekableStreamAsync(
                        source,
                        downloadMetadata.EstimatedSize,
                        token).ConfigureAwait(false);
                    return RetrievalResult.NewDataset(fields, warnings);
                }
                // Transparent reply: no data to return, only the dispatcher's warnings, or an
                // empty array when they are null.
                case RetrieveItemTransparentResultDto transparentResult:
                    return RetrievalResult.NewTransparent(transparentResult.Warnings ?? Array.Empty<string>());
                // Any other reply type, or a null reply, ends the retrieval with an exception.
                default:
                    throw new Exception("Unexpected result type while retrieving dataset");
            }
        }

        /// <summary>
        /// Returns null when there is no input dataset. Otherwise it stores the dataset locally for
        /// this space with the default ticket lifetime and returns the ticket string the store
        /// hands back.
        /// </summary>
        async Task<string> UploadInputDatasetAsync(
            FSharpOption<Dataset> inputDataset,
            string spaceName,
            CancellationToken token)
        {
            if (inputDataset.IsNone())
                return null;

            return await agentLocalDatasetExchangeStore
                .PutDatasetAsync(inputDataset.Value, spaceName, DatasetExchangeDefaults.TicketTtl, token)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Resolves an asset by id and/or path using the chosen strategy. A missing id is sent as
        /// null and a missing path as an empty string. When nothing is found, the query's own id
        /// and path are echoed back. When found, null text fields in the reply are replaced by
        /// empty strings, and the resolved-by value is converted with FromRpcDto, which throws for
        /// unknown values.
        /// </summary>
        public async Task<ResolveAssetResult> ResolveAsset(FSharpOption<string> spaceName, AssetResolveQuery query, CancellationToken token)
        {
            var space = spaceName.ValueOrThrowException("Well-formed space name is required");
            var response = await agentDispatcherRpcClientsPool
                .Get<IAgentCatalogOperationsRPCController>()
                .ResolveAsset(new CatalogResolveAssetRpcRequestDto
                {
                    SpaceName = space,
                    AssetId = query.AssetId?.Value,
                    AssetPath = query.AssetPath ?? string.Empty,
                    Strategy = ToStrategyDto(query.Strategy),
                })
                .ConfigureAwait(false);

            // A miss is a normal result here, not an exception.
            if (!response.IsFound)
                return ResolveAssetResult.NewNotFound(query.AssetId, query.AssetPath ?? string.Empty);

            return ResolveAssetResult.NewFound(
                new ResolvedAssetInfo(
                    response.ResolvedId,
                    response.ResolvedPath ?? string.Empty,
                    response.Name ?? string.Empty,
                    response.Description ?? string.Empty,
                    response.IconName ?? string.Empty,
                    FromRpcDto(response.ResolvedBy),
                    response.CanBeComputed,
                    response.AcceptsInputDataset));
        }

        /// <summary>
        /// Lists catalog items under a directory designator and maps each item to one dataset row
        /// with nine columns. No warnings are produced.
        /// </summary>
        public async Task<RetrievalResult> ListItems(
            FSharpOption<string> spaceName, 
            MaterializedAssetDesignator assetDirectory, 
            CancellationToken token)
        {
            // Same guard as the other operations: a None space name throws before any RPC is made.
            if (!spaceName.IsSome())
                throw new Exception("Space name is required");

            var space = spaceName.Value;
            var request = new CatalogListItemsRpcRequestDto
            {
                SpaceName = space,
                MaterializedAssetDesignator = MaterializedAssetDesignatorDto.From(assetDirectory)
            };

            var catalogItems = await agentDispatcherRpcClientsPool
              .Get<IAgentCatalogOperationsRPCController>()
              .ListItems(request)
              .ConfigureAwait(false);

            var dataTable = new CatalogItemDatasetMapper<CatalogItemDto>(
                ("Directory", item => item.ParentDirectoryPath),
                ("Item name", item => item.DisplayName),
                ("Item type", item => item.Type),
                ("Last modified", item => item.UpdatedUtc.HasValue ? item.UpdatedUtc.Value.ToLocalTime() : (DateTime?)null),
                ("Definition", item => item.Definition),
                ("Parameters", item => item.ParameterNames),
                ("Connector", item => item.Connector),
                ("Short description", item => item.ShortDescription),
                ("Long description", item => item.LongDescription)
            )
            .Map(catalogItems);

            return RetrievalResult.NewDataset(dataTable, Array.Empty<string>());
        }

        /// <summary>
        /// Lists subdirectories of a directory designator as a one-column dataset of full paths.
        /// The item-listing request DTO is reused as the request.
        /// </summary>
        public async Task<RetrievalResult> ListDirectories(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator parentDirectory,
            CancellationToken token)
        {
            if (!spaceName.IsSome())
                throw new Exception("Space name is required");

            var space = spaceName.Value;
            var request = new CatalogListItemsRpcRequestDto
            {
                SpaceName = space,
                MaterializedAssetDesignator = MaterializedAssetDesignatorDto.From(parentDirectory),
            };

            var catalogDirectories = await agentDispatcherRpcClientsPool
                .Get<IAgentCatalogOperationsRPCController>()
                .ListDirectories(request)
                .ConfigureAwait(false);

            var dataTable = new CatalogItemDatasetMapper<CatalogDirectoryDto>(
                    ("Directory", item => item.FullPath))
                .Map(catalogDirectories);

            return RetrievalResult.NewDataset(dataTable, Array.Empty<string>());
        }

        /// <summary>
        /// Reads field definitions from the rows of a dataset and sends them to the dispatcher,
        /// which adds or updates those fields on the target asset. The column names are resolved
        /// once, and then every row index contributes a (name, description, isOptional) tuple. When
        /// deleteNotMatchedFields is true, the dispatcher is told to drop fields not in the list.
        /// </summary>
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
            if (!spaceName.IsSome())
                throw new Exception("Space name is required");

            var space = spaceName.Value;
            // Absent optional columns are sent as null names, which tells the dispatcher those
            // columns were not supplied.
            var descriptionColumnName = descriptionColumn.IsSome() ? descriptionColumn.Value : null;
            var isOptionalColumnName = isOptionalColumn.IsSome() ? isOptionalColumn.Value : null;

            var nameField = fields.GetField(nameColumn);
            // A null field object makes the per-row lookups below yield null through the `?.`
            // operator.
            var descriptionField = descriptionColumn.IsNone() ? null : fields.GetField(descriptionColumn.Value);
            var isOptionalField = isOptionalColumn.IsNone() ? null : fields.GetField(isOptionalColumn.Value);

            var rows = new List<(string Name, string Description, bool IsOptional)>();
            // fields.Length is used as the row count, so the loop visits each row index from 0 to
            // Length - 1.
            for (var i = 0; i < fields.Length; i++)
            {
                var name = nameField[i].Content;
                var description = descriptionField?[i].Content;
                // Only a Boolean cell holding true marks a field optional. Text "true", the number
                // 1, an empty cell or a missing column all count as false.
                var isOptionalCell = isOptionalField?[i] as Cell.Boolean;
                var isOptional = isOptionalCell is not null && isOptionalCell.Item;
                rows.Add((name, description, isOptional));
            }

            var request = new CatalogAddOrUpdateFieldsRpcRequestDto
            {
                SpaceName = space,
                MaterializedAssetDesignator = MaterializedAssetDesignatorDto.From(targetAssetPath),
                DescriptionColumn = descriptionColumnName,
                IsOptionalColumn = isOptionalColumnName,
                DeleteNotMatchedFields = deleteNotMatchedFields,
                Fields = rows,
            };

            await agentDispatcherRpcClientsPool
                .Get<IAgentCatalogOperationsRPCController>()
                .AddOrUpdateFields(request)
                .ConfigureAwait(false);

            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        /// <summary>
        /// Updates the short and long descriptions of an asset. An option that is None is sent as
        /// null, and the dispatcher decides what a null description means. Returns a transparent
        /// result with no warnings.
        /// </summary>
        public async Task<RetrievalResult> UpdateDescriptions(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator targetAssetPath,
            FSharpOption<string> description,
            FSharpOption<string> longDescription,
            CancellationToken token)
        {
            if (!spaceName.IsSome())
                throw new Exception("Space name is required");

            var space = spaceName.Value;
            var request = new CatalogUpdateDescriptionsRpcRequestDto
            {
                SpaceName = space,
                MaterializedAssetDesignator = MaterializedAssetDesignatorDto.From(targetAssetPath),
                Description = !description.IsNone() ? description.Value : null,
                LongDescription = !longDescription.IsNone() ? longDescription.Value : null,
            };

            await agentDispatcherRpcClientsPool
                .Get<IAgentCatalogOperationsRPCController>()
                .UpdateDescriptions(request)
                .ConfigureAwait(false);

            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        /// <summary>
        /// Lists the fields of an asset as a dataset with five columns, one row per field. The
        /// item-listing request DTO is reused as the request.
        /// </summary>
        public async Task<RetrievalResult> ListFields(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator targetAssetPath,
            CancellationToken token)
        {
            if (!spaceName.IsSome())
                throw new Exception("Space name is required");

            var space = spaceName.Value;
            var request = new CatalogListItemsRpcRequestDto
            {
                SpaceName = space,
                MaterializedAssetDesignator = MaterializedAssetDesignatorDto.From(targetAssetPath),
            };

            var catalogFields = await agentDispatcherRpcClientsPool
                .Get<IAgentCatalogOperationsRPCController>()
                .ListFields(request)
                .ConfigureAwait(false);

            var dataTable = new CatalogItemDatasetMapper<CatalogFieldDto>(
                    ("Field name", field => field.Name),
                    ("Field description", field => field.Description),
                    ("Is optional", field => field.IsOptional),
                    ("Data type", field => field.DataType),
                    ("Data role", field => field.DataRole)
                )
                .Map(catalogFields);

            return RetrievalResult.NewDataset(dataTable, Array.Empty<string>());
        }

        /// <summary>
        /// Deletes fields from an asset. When no names are given, Fields is sent as null, and the
        /// dispatcher decides which fields that covers.
        /// </summary>
        public async Task<RetrievalResult> DeleteFields(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator targetAssetPath,
            FSharpOption<string[]> specificFieldNames,
            CancellationToken token)
        {
            if (!spaceName.IsSome())
                throw new Exception("Space name is required");

            var space = spaceName.Value;
            var request = new CatalogDeleteFieldsRpcRequestDto
            {
                SpaceName = space,
                MaterializedAssetDesignator = MaterializedAssetDesignatorDto.From(targetAssetPath),
                Fields = specificFieldNames.IsSome() ? specificFieldNames.Value : null,
            };

            await agentDispatcherRpcClientsPool
                .Get<IAgentCatalogOperationsRPCController>()
                .DeleteFields(request)
                .ConfigureAwait(false);

            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        /// <summary>
        /// Deletes a catalog item. failIfNotExists is sent as FailIfNotFound, so whether a missing
        /// item is an error is decided remotely.
        /// </summary>
        public async Task<RetrievalResult> DeleteItem(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator targetAssetPath,
            bool failIfNotExists,
            CancellationToken token)
        {
            if (!spaceName.IsSome())
                throw new Exception("Space name is required");

            var space = spaceName.Value;
            var request = new CatalogDeleteItemRpcRequestDto
            {
                SpaceName = space,
                MaterializedAssetDesignator = MaterializedAssetDesignatorDto.From(targetAssetPath),
                FailIfNotFound = failIfNotExists,
            };

            await agentDispatcherRpcClientsPool
                .Get<IAgentCatalogOperationsRPCController>()
                .DeleteItem(request)
                .ConfigureAwait(false);

            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        /// <summary>
        /// Moves an item into another directory. The overwrite choice is turned into a collision
        /// rule before the request is built.
        /// </summary>
        public async Task<RetrievalResult> MoveItem(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator targetAssetPath,
            MaterializedAssetDesignator targetDirectoryPath,
            OverwriteBehavior overwriteBehavior,
            CancellationToken token)
        {
            if (!spaceName.IsSome())
                throw new Exception("Space name is required");

            var space = spaceName.Value;
            // Mapping: Overwrite goes to Overwrite, Fail to Fail, and DoNothing to Skip. Any other
            // case throws here, before anything is sent.
            var conflictBehavior = overwriteBehavior switch
            {
                { IsOverwrite: true } => OnCollision.Overwrite,
                { IsFail: true } => OnCollision.Fail,
                { IsDoNothing: true } => OnCollision.Skip,
                _ => throw new ArgumentOutOfRangeException(nameof(overwriteBehavior)),
            };

            var request = new CatalogMoveItemRpcRequestDto
            {
                SpaceName = space,
                TargetAssetPath = MaterializedAssetDesignatorDto.From(targetAssetPath),
                TargetDirectoryPath = MaterializedAssetDesignatorDto.From(targetDirectoryPath),
                ConflictBehavior = conflictBehavior,
            };

            await agentDispatcherRpcClientsPool
                .Get<IAgentCatalogOperationsRPCController>()
                .MoveItem(request)
                .ConfigureAwait(false);

            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        /// <summary>
        /// Renames an item in place using the same overwrite-to-collision mapping as MoveItem.
        /// </summary>
        public async Task<RetrievalResult> RenameItem(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator targetAssetPath,
            string desiredName,
            OverwriteBehavior overwriteBehavior,
            CancellationToken token)
        {
            if (!spaceName.IsSome())
                throw new Exception("Space name is required");

            var space = spaceName.Value;
            var conflictBehavior = overwriteBehavior switch
            {
                { IsOverwrite: true } => OnCollision.Overwrite,
                { IsFail: true } => OnCollision.Fail,
                { IsDoNothing: true } => OnCollision.Skip,
                _ => throw new ArgumentOutOfRangeException(nameof(overwriteBehavior)),
            };

            var request = new CatalogRenameItemRpcRequestDto
            {
                SpaceName = space,
                MaterializedAssetDesignator = MaterializedAssetDesignatorDto.From(targetAssetPath),
                DesiredName = desiredName,
                ConflictBehavior = conflictBehavior,
            };

            await agentDispatcherRpcClientsPool
                .Get<IAgentCatalogOperationsRPCController>()
                .RenameItem(request)
                .ConfigureAwait(false);

            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        /// <summary>
        /// Creates a directory. The designator names the parent and DesiredName the new folder. The
        /// same request DTO as RenameDirectory is used, and there the designator is the directory
        /// itself.
        /// </summary>
        public async Task<RetrievalResult> CreateDirectory(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator parentPath,
            string desiredName,
            bool failIfExists,
            CancellationToken token)
        {
            if (!spaceName.IsSome())
                throw new Exception("Space name is required");

            var space = spaceName.Value;
            var request = new CatalogCreateRenameDirectoryRpcRequestDto
            {
                SpaceName = space,
                MaterializedAssetDesignator = MaterializedAssetDesignatorDto.From(parentPath),
                DesiredName = desiredName,
                FailIfExists = failIfExists,
            };

            await agentDispatcherRpcClientsPool
                .Get<IAgentCatalogOperationsRPCController>()
                .CreateDirectory(request)
                .ConfigureAwait(false);

            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        /// <summary>
        /// Deletes a directory. It reuses the item-deletion request DTO but calls the
        /// directory-specific endpoint.
        /// </summary>
        public async Task<RetrievalResult> DeleteDirectory(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator targetPath,
            bool failIfNotFound,
            CancellationToken token)
        {
            if (!spaceName.IsSome())
                throw new Exception("Space name is required");

            var space = spaceName.Value;
            var request = new CatalogDeleteItemRpcRequestDto
            {
                SpaceName = space,
                MaterializedAssetDesignator = MaterializedAssetDesignatorDto.From(targetPath),
                FailIfNotFound = failIfNotFound,
            };

            await agentDispatcherRpcClientsPool
                .Get<IAgentCatalogOperationsRPCController>()
                .DeleteDirectory(request)
                .ConfigureAwait(false);

            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        /// <summary>
        /// Moves a directory under another directory. failIfExists is sent in the DTO field
        /// FailIfExist.
        /// </summary>
        public async Task<RetrievalResult> MoveDirectory(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator directoryPath,
            MaterializedAssetDesignator targetDirectoryPath,
            bool failIfExists,
            CancellationToken token)
        {
            if (!spaceName.IsSome())
                throw new Exception("Space name is required");

            var space = spaceName.Value;
            var request = new CatalogMoveDirectoryRpcRequestDto
            {
                SpaceName = space,
                DirectoryPath = MaterializedAssetDesignatorDto.From(directoryPath),
                TargetDirectoryPath = MaterializedAssetDesignatorDto.From(targetDirectoryPath),
                FailIfExist = failIfExists,
            };

            await agentDispatcherRpcClientsPool
                .Get<IAgentCatalogOperationsRPCController>()
                .MoveDirectory(request)
                .ConfigureAwait(false);

            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        /// <summary>
        /// Renames a directory. Here the designator is the directory being renamed, not a parent as
        /// in CreateDirectory.
        /// </summary>
        public async Task<RetrievalResult> RenameDirectory(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator targetDirectoryPath,
            string desiredName,
            bool failIfExists,
            CancellationToken token)
        {
            if (!spaceName.IsSome())
                throw new Exception("Space name is required");

            var space = spaceName.Value;
            var request = new CatalogCreateRenameDirectoryRpcRequestDto
            {
                SpaceName = space,
                MaterializedAssetDesignator = MaterializedAssetDesignatorDto.From(targetDirectoryPath),
                DesiredName = desiredName,
                FailIfExists = failIfExists,
            };

            await agentDispatcherRpcClientsPool
                .Get<IAgentCatalogOperationsRPCController>()
                .RenameDirectory(request)
                .ConfigureAwait(false);

            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        /// <summary>
        /// Sets a metric to a number. The value must be a Number cell; any other cell, including
        /// text such as "5" or an empty cell, throws before the RPC, so the value sent is never
        /// null.
        /// </summary>
        public async Task<RetrievalResult> SetMetricValue(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator assetPath,
            Cell value,
            CancellationToken token)
        {
            if (!spaceName.IsSome())
                throw new Exception("Space name is required");

            var space = spaceName.Value;
            decimal? numberValue = null;
            if (value is Cell.Number numberCell)
                numberValue = numberCell.Item;
            else
                throw new Exception($"Value '{value}' is not a number");

            var request = new CatalogSetMetricValueRpcRequestDto
            {
                SpaceName = space,
                MaterializedAssetDesignator = MaterializedAssetDesignatorDto.From(assetPath),
                Value = numberValue,
            };

            await agentDispatcherRpcClientsPool
                .Get<IAgentCatalogOperationsRPCController>()
                .SetMetricValue(request)
                .ConfigureAwait(false);

            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        /// <summary>
        /// Reads a metric and returns a one-row dataset whose column names come from the entity's
        /// display name. For a metric shown as "Revenue", the columns are "Revenue", "Meaning of
        /// Revenue" and "Formatted Revenue". The item-listing request DTO is reused as the request.
        /// </summary>
        public async Task<RetrievalResult> GetMetricValue(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator assetPath,
            CancellationToken token)
        {
            if (!spaceName.IsSome())
                throw new Exception("Space name is required");

            var space = spaceName.Value;
            var request = new CatalogListItemsRpcRequestDto
            {
                SpaceName = space,
                MaterializedAssetDesignator = MaterializedAssetDesignatorDto.From(assetPath),
            };

            var result = await agentDispatcherRpcClientsPool
                .Get<IAgentCatalogOperationsRPCController>()
                .GetMetricValue(request)
                .ConfigureAwait(false);

            return RetrievalResult.SingleRowDataset(
                [
                    (result.EntityDisplayName, !result.MainValue.HasValue ? Cell.Nothing : Cell.NewNumber(result.MainValue.Value)),
                    ("Meaning of " + result.EntityDisplayName, result.Zone == null ? Cell.Nothing : Cell.New(result.Zone)),
                    ("Formatted " + result.EntityDisplayName, string.IsNullOrWhiteSpace(result.MainValueText) ? Cell.Nothing : Cell.New(result.MainValueText))
                ],
                Array.Empty<string>());
        }

        /// <summary>
        /// Sends the number as the increment amount, using the set-metric request DTO but the
        /// increment endpoint. It applies the same Number-only check as SetMetricValue, and
        /// negative amounts are not rejected here.
        /// </summary>
        public async Task<RetrievalResult> IncrementMetric(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator itemPath,
            Cell value,
            CancellationToken token)
        {
            if (!spaceName.IsSome())
                throw new Exception("Space name is required");

            var space = spaceName.Value;
            decimal? numberValue = null;
            if (value is Cell.Number numberCell)
                numberValue = numberCell.Item;
            else
                throw new Exception($"Value '{value}' is not a number");

            var request = new CatalogSetMetricValueRpcRequestDto
            {
                SpaceName = space,
                MaterializedAssetDesignator = MaterializedAssetDesignatorDto.From(itemPath),
                Value = numberValue,
            };

            await agentDispatcherRpcClientsPool
                .Get<IAgentCatalogOperationsRPCController>()
                .IncrementMetric(request)
                .ConfigureAwait(false);

            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        /// <summary>
        /// Sets a state value. The cell is first turned into text by CellToString, so an empty cell
        /// is sent as null, and unsupported cell kinds throw before the RPC.
        /// </summary>
        public async Task<RetrievalResult> SetStateValue(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator itemPath,
            Cell value,
            CancellationToken token)
        {
            if (!spaceName.IsSome())
                throw new Exception("Space name is required");

            var space = spaceName.Value;
            var textValue = CellToString(value);

            var request = new CatalogSetStateValueRpcRequestDto
            {
                SpaceName = space,
                MaterializedAssetDesignator = MaterializedAssetDesignatorDto.From(itemPath),
                Value = textValue,
            };

            await agentDispatcherRpcClientsPool
                .Get<IAgentCatalogOperationsRPCController>()
                .SetStateValue(request)
                .ConfigureAwait(false);

            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        /// <summary>
        /// Reads a state value into a one-row dataset with two columns named after the entity.
        /// Blank value text or a blank meaning gives an empty cell.
        /// </summary>
        public async Task<RetrievalResult> GetStateValue(
            FSharpOption<string> spaceName,
            MaterializedAssetDesignator assetPath,
            CancellationToken token)
        {
            if (!spaceName.IsSome())
                throw new Exception("Space name is required");

            var space = spaceName.Value;
            var request = new CatalogListItemsRpcRequestDto
            {
                SpaceName = space,
                MaterializedAssetDesignator = MaterializedAssetDesignatorDto.From(assetPath),
            };

            var result = await agentDispatcherRpcClientsPool
                .Get<IAgentCatalogOperationsRPCController>()
                .GetStateValue(request)
                .ConfigureAwait(false);

            return RetrievalResult.SingleRowDataset(
                [
                    (result.EntityDisplayName, string.IsNullOrWhiteSpace(result.ValueText) ? Cell.Nothing : Cell.New(result.ValueText)),
                    ("Meaning of " + result.EntityDisplayName, string.IsNullOrWhiteSpace(result.MeaningDisplayName) ? Cell.Nothing : Cell.New(result.MeaningDisplayName))
                ],
                Array.Empty<string>());
        }

        /// <summary>
        /// Returns null for a null or Nothing cell. Text is returned as is, a number uses its
        /// culture-dependent ToString, and a boolean becomes "True" or "False". Any other cell kind
        /// throws ArgumentException.
        /// </summary>
        static string CellToString(Cell value)
        {
            if (value is null || value.IsNothing)
                return null;

            return value switch
            {
                Cell.Text textCell => textCell.Item,
                Cell.Number numberCell => numberCell.Item.ToString(),
                Cell.Boolean boolCell => boolCell.Item.ToString(),
                _ => throw new ArgumentException("Value must be Text, Number, Boolean, or Nothing", nameof(value)),
            };
        }

        /// <summary>
        /// Checks the four strategy cases in order and maps each to the matching DTO value. Any
        /// other case throws.
        /// </summary>
        static CatalogResolveAssetStrategyRpcDto ToStrategyDto(AssetResolveStrategy strategy)
        {
            if (strategy.IsPreferIdThenPath)
                return CatalogResolveAssetStrategyRpcDto.PreferIdThenPath;
            if (strategy.IsPreferPathThenId)
                return CatalogResolveAssetStrategyRpcDto.PreferPathThenId;
            if (strategy.IsIdOnly)
                return CatalogResolveAssetStrategyRpcDto.IdOnly;
            if (strategy.IsPathOnly)
                return CatalogResolveAssetStrategyRpcDto.PathOnly;
            throw new ArgumentOutOfRangeException(nameof(strategy));
        }

        /// <summary>
        /// Only Id and Path are accepted. Any other value, such as an integer cast outside the
        /// enum, throws with the offending value attached.
        /// </summary>
        static AssetResolvedBy FromRpcDto(CatalogResolveAssetResolvedByRpcDto resolvedBy)
        {
            return resolvedBy switch
            {
                CatalogResolveAssetResolvedByRpcDto.Id => AssetResolvedBy.Id,
                CatalogResolveAssetResolvedByRpcDto.Path => AssetResolvedBy.Path,
                _ => throw new ArgumentOutOfRangeException(nameof(resolvedBy), resolvedBy, "Unknown asset resolved-by value"),
            };
        }
    }
}
