/*
 * Exports a dataset to a Power BI push dataset and can report, per row, whether the export reached
 * the service. ExportDatasetAsync gets an access token, normalises the table and dataset names,
 * builds and validates a Dataset, then resolves the workspace. It then calls CreateOrUpdateDataset
 * to obtain a dataset id and PushRowsAsync to stream the rows. PushRowsAsync sends the rows as
 * JSON requests of at most ChunkItemCount rows, each kept under a byte budget, and tracks how many
 * rows have been accepted so far. When results are collected, PushRowsMetadata turns that count,
 * plus any error, into an extra "PushRows" field appended to the caller's fields.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.PowerBi.Client;
using Morph.DataDrivers.PowerBi.Client.Dto;
using Morph.DataDrivers.PowerBi.Model;
using Morph.DataDrivers.PowerBi.Requests;
using Morph.DataDrivers.RestApi;
using Morph.DataDrivers.RestApi.Model;
using Morph.FSContracts;
using Morph.DataServices;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.PowerBi
{
    public sealed class PowerBiExportDatasetCommandDriver : PowerBiDriverBase
    {
        /// <summary>
        /// Upper bound on rows per push request; writeChunk may stop earlier when the byte budget
        /// is reached.
        /// </summary>
        int chunkItemCount = 10000;
        /// <summary>
        /// Passed to each PowerBiClient created in ExportDatasetAsync as its request timeout.
        /// </summary>
        TimeSpan chunkExportTimeout = TimeSpan.FromSeconds(120);

        public PowerBiExportDatasetCommandDriver(PowerBiDataConnector powerBiDataConnector) : base(powerBiDataConnector)
        {
        }

        public int ChunkItemCount { get => chunkItemCount; set => chunkItemCount = value; }
        public TimeSpan ChunkExportTimeout { get => chunkExportTimeout; set => chunkExportTimeout = value; }

        /// <summary>
        /// Request size ceiling in bytes (16 MiB); PushRowsAsync derives each chunk's byte budget
        /// from it.
        /// </summary>
        static readonly long maxRequestSize = 16777216;

        /// <summary>
        /// Returns the request's fields, with a "PushRows" result field appended when
        /// CollectResults is set. An authorization failure inside the workspace is rethrown as a
        /// PowerBiException that names the workspace.
        /// </summary>
        public async Task<Field[]> ExportDatasetAsync(ExportDatasetRequest request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            cancellationToken.ThrowIfCancellationRequested();
            // The token is fetched before the row count is checked, so authentication runs even
            // for an empty dataset.
            string accessToken = await AzureAuthenticator.GetAccessTokenAsync(cancellationToken);

            var tableName = PowerBiHelper.PrepareTableName(request.TableName);

            string datasetName = PowerBiHelper.PrepareTableName(request.DatasetName);

            var preparedDataset = Dataset.fromFields(tableName, request.Columns,request.Dataset);

            // Validation runs on the prepared dataset, so a request that fails it stops before any
            // Power BI call is made.
            ExportDatasetPrevalidator.ValidateRequest(preparedDataset, cancellationToken);


            // Only a non-empty dataset touches the service; with zero rows no client is created
            // and no dataset or table is created or updated.
            if (preparedDataset.RowsCount > 0)
            {
                using(var client = new PowerBiClient(accessToken, ChunkExportTimeout))
                {
                    var workspaceId = await _ResolveWorkspaceOrFailAsync(client, request.WorkspaceId, cancellationToken);

                    try
                    {
                        var datasetId = await this.CreateOrUpdateDataset(
                           client,
                           workspaceId,
                           datasetName,
                           new[] {
                                    new PowerBiTableSchema()
                                    {
                                        Name = preparedDataset.Name,
                                        Columns = request.Columns.ToList(),
                                    }},
                               request.UpdateTableSchema,
                                request.CreateDatasetIfDoesntExist,
                            cancellationToken);

                        // Receives None unless CollectResults is set; otherwise it gets Some
                        // result field, also on a push failure, because PushRowsAsync then reports
                        // the failure in that field instead of throwing.
                        var metadata = await PushRowsAsync(client, preparedDataset, workspaceId.WorkspaceGuid, datasetId, request.CollectResults, cancellationToken);

                        var resultFields = request.Dataset.Fields;
                        if (request.CollectResults && OptionExt.IsSome(metadata))
                        {
                            resultFields = DatasetModule.AppendField(metadata.Value, resultFields);
                        }
                        return resultFields;
                    }
                    catch (PowerBiUnauthorizedException error)
                    {
                        throw new PowerBiException($"Insufficient access to the workspace \"{request.WorkspaceId}\". Did you invite the service principal account?", error);
                    }
                }
            }
            else
            {
                // Empty-input path: PushRowsMetadata with RowsCount 0 yields a zero-length
                // "PushRows" column, so the appended field still matches the zero-row dataset.
                var resultFields = request.Dataset.Fields;
                if (request.CollectResults)
                {
                    resultFields = DatasetModule.AppendField(PushRowsMetadata(preparedDataset, 0, FSharpOption<Exception>.None), resultFields);
                }
                return resultFields;
            }
        }


        /// <summary>
        /// Returns the id of the target dataset, found by exact name match within the workspace.
        /// With no match it creates the dataset if allowed, and otherwise throws. With one match it
        /// checks that the add-rows API is enabled and that every source table already exists, then
        /// optionally re-puts each table schema. With more than one match it throws.
        /// </summary>
        async Task<string> CreateOrUpdateDataset(PowerBiClient powerBiClient, ResolvedWorkspaceId workspaceId, string datasetName, IEnumerable<PowerBiTableSchema> tables, bool updateTableSchemaIfExists, bool createDatasetIfIfDoesntExist, CancellationToken cancellationToken)
        {
            if(workspaceId is null)
            {
                throw new ArgumentNullException(nameof(workspaceId));
            }

            // A null dataset list from the service is treated as empty, which leads to the
            // create-or-fail branch below.
            DatasetMetadataDto[] datasets = (await _GetResultOrFail(powerBiClient, async client => await client.Dataset.GetDatasetsListAsync(workspaceId.WorkspaceGuid, cancellationToken), cancellationToken)).Value?.Where(_ => _.Name == datasetName)?.ToArray() ?? new DatasetMetadataDto[0];

            switch (datasets.Length)
            {
                case 0:
                    if (createDatasetIfIfDoesntExist)
                    {
                        return
                            (await PostDataset(powerBiClient, workspaceId.WorkspaceGuid, datasetName, tables, cancellationToken)).Id;
                    }
                    else
                    {
                        throw new Exception($"Failed to create or update the dataset \"{datasetName}\" in Power BI workspace \"{workspaceId.WorkspaceId}\". You must create the dataset using Morph. For detailed instructions, refer to: https://help.tordanix.com/user-guide-windows/target-reference/export-to-power-bi-service");
                    }
                case 1:
                    // The switch branch guarantees exactly one element; a null entry still fails
                    // here rather than later.
                    DatasetMetadataDto targetDataset = datasets[0] ?? throw new ArgumentNullException("dataset");

                    if (targetDataset.AddRowsApiEnabled != true)
                    {
                        throw new Exception("The API isn't enabled for the destination workspace");
                    }

                    var existingTables = await _GetResultOrFail(powerBiClient, async client => await client.Dataset.GetTablesAsync(workspaceId.WorkspaceGuid, targetDataset.Id, cancellationToken), cancellationToken);

                    // Every table named in the request must already exist in the dataset; this
                    // check runs before any schema update, so nothing is modified if one is
                    // missing.
                    foreach (var sourceTable in tables)
                    {
                        if (existingTables.Value.All(_ => _.Name != sourceTable.Name))
                        {
                            throw new Exception($"Error: The {sourceTable.Name} table in the Power BI Dataset \"{datasetName}\" cannot be modified by API because it is neither defined in the dataset nor exists within the workspace \"{workspaceId.WorkspaceId}\".");
                        }
                    }

                    // Schemas are replaced one table at a time; if a later PUT fails, the earlier
                    // tables stay updated.
                    if (updateTableSchemaIfExists)
                    {
                        foreach (var powerBiTable in tables)
                        {
                            await CreateOrUpdateTable(powerBiClient, workspaceId.WorkspaceGuid, targetDataset.Id, powerBiTable, cancellationToken);
                        }
                    }

                    return targetDataset.Id;
                default:
                    throw new Exception("More than one dataset with the same name has been found in the Power BI workspace.");
            }
        }


        /// <summary>
        /// Replaces a table's schema by sending its name and columns, with each column type mapped
        /// through convertFromPowerBiColumnType.
        /// </summary>
        async Task<string> CreateOrUpdateTable(PowerBiClient client, FSharpOption<Guid> workspaceId, string datasetId, PowerBiTableSchema table, CancellationToken cancellationToken)
        {
            if(table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            var dto = new PutDatasetTableRequestDto()
            {
                Name = table.Name,
                Columns = table.Columns.Select(_ => new Column() { DataType = this.convertFromPowerBiColumnType(_.ColumnType),  Name = _.Name}).ToList()
            };


            var id = await _GetResultOrFail(client, async _ => await _.Dataset.PutTableAsync(workspaceId, datasetId, dto, cancellationToken), cancellationToken);
            return id;
        }

        /// <summary>
        /// Creates a new dataset in Push mode that contains the given tables; the service's
        /// response carries the new dataset id.
        /// </summary>
        async Task<PostDatasetResponseDto> PostDataset(PowerBiClient client, FSharpOption<Guid> workspaceId, string name, IEnumerable<PowerBiTableSchema> tables, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Table name must not be empty.", nameof(name));
            }

            var request = new PostDatasetRequestDto
            {
                DefaultMode = DefaultMode.Push,
                Name = name,
                Tables = tables.Select(schema => new Table
                {
                    Name = schema.Name,
                    Columns = schema.Columns.Select(
                        col => new Column
                        {
                            DataType = convertFromPowerBiColumnType(col.ColumnType),
                            Name = col.Name
                        }).ToList()
                }).ToList()
            };

            return await _GetResultOrFail(client, async _ => await _.Dataset.PostDatasetAsync(workspaceId, request, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Maps each supported column type one-to-one to the REST DataType; any other value throws
        /// NotImplementedException.
        /// </summary>
        DataType convertFromPowerBiColumnType(PowerBiColumnType columnType)
        {
            switch (columnType)
            {
                case PowerBiColumnType.Bool:
                    return DataType.Bool;
                case PowerBiColumnType.Datetime:
                    return DataType.Datetime;
                case PowerBiColumnType.Decimal:
                    return DataType.Decimal;
                case PowerBiColumnType.Double:
                    return DataType.Double;
                case PowerBiColumnType.Int64:
                    return DataType.Int64;
                case PowerBiColumnType.String:
                    return DataType.String;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Computes a fixed byte allowance from the column list alone, independent of the row
        /// count. Each column adds its UTF-8 name length plus the 3-byte "\":[" separator, then
        /// 16000 bytes for a String column or 60 for any other type. For columns Name (String) and
        /// Id (Int64) this gives 4+3+16000 + 2+3+60 = 16072, and the trailing 5-byte "],[{\""
        /// brings it to 16077.
        /// </summary>
        private long calculateSizeOf(Dataset dataset)
        {
            if (dataset == null)
            {
                throw new ArgumentNullException(nameof(dataset));
            }

            long size = 0;

            foreach(var column in dataset.Columns)
            {
                size += System.Text.Encoding.UTF8.GetBytes(column.Name).Length +
                    System.Text.Encoding.UTF8.GetBytes("\":[").Length;
                if(column.Type == PowerBiColumnType.String)
                {
                    size += 1000 * 16;
                } else
                {
                    size += 60;
                }
            }

            size += System.Text.Encoding.UTF8.GetBytes("],[{\"").Length;

            return size;


        }

        /// <summary>
        /// Pushes rows in chunks until every row is accepted, rebuilding the JSON for each attempt.
        /// chunkStartIndex counts only the rows the service has accepted, so an expired token leads
        /// to a retry of the same chunk after refreshing the token. With withMetadata set, any
        /// failure other than unauthorized is returned as a result field that marks the rows
        /// accepted so far. Without it, the failure is thrown, wrapped in a PowerBiException where
        /// applicable.
        /// </summary>
        async Task<FSharpOption<Field>> PushRowsAsync(PowerBiClient client, Dataset dataset, FSharpOption<Guid> workspaceId, string datasetId, bool withMetadata, CancellationToken cancellationToken)
        {
            int chunkStartIndex = 0;
            int bufferSize = 8192;

            var baseChunkSize = this.calculateSizeOf(dataset);
            // Example: with the 16077-byte allowance from calculateSizeOf, the budget is 16777216
            // - 16384 - 16077 - 20 = 16744735 bytes. The 2 * bufferSize reserve covers text still
            // held in the StreamWriter buffer, which stream.Position does not yet show.
            long maxAvailableChunkSize = maxRequestSize - (2 * bufferSize) - baseChunkSize - 20; // 20 - spare for json formatting


            try
            {
                while (chunkStartIndex < dataset.RowsCount)
                {
                    using (var stream = new MemoryStream())
                    {
                        using (var sw = new StreamWriter(stream, System.Text.Encoding.UTF8, bufferSize))
                        using (var jsonWriter = new JsonTextWriter(sw))
                         {
                            // Returns how many rows went into this chunk; that count is added to
                            // chunkStartIndex only after the service accepts the chunk.
                            var chunkCount = writeChunk(dataset, jsonWriter, chunkStartIndex, ChunkItemCount, stream, maxAvailableChunkSize);

                            var result = await client.Dataset.PushRowsAsync(workspaceId, datasetId, dataset.Name, stream, cancellationToken);
                            
                            if (result.IsSucceed)
                            {
                                chunkStartIndex += chunkCount;
                            } else
                            {
                                // Retry path: the client gets a new token and the loop rebuilds
                                // the same chunk in a fresh stream, because chunkStartIndex has
                                // not moved.
                                if(result.Error is PowerBiTokenExpiredException)
                                {
                                    string newToken = await AzureAuthenticator.GetAccessTokenAsync(cancellationToken);

                                    client.SetAccessToken(newToken);
                                } else
                                {
                                    throw result.Error;
                                }
                            }
                        }


                    }
                }

                if (withMetadata)
                {
                    return FSharpOption<Field>.Some(PushRowsMetadata(dataset, chunkStartIndex, FSharpOption<Exception>.None));
                }
                else
                {
                    return FSharpOption<Field>.None;
                }
            }
            catch (PowerBiUnauthorizedException)
            {
                // Unauthorized errors bypass the metadata path so that ExportDatasetAsync can
                // rethrow them with a workspace-specific message.
                throw;
            }
            catch (Exception error)
            {
                // When collecting results, the error is recorded in the field and not thrown; rows
                // before chunkStartIndex count as pushed.
                if (withMetadata)
                {
                    return FSharpOption<Field>.Some(PushRowsMetadata(dataset, chunkStartIndex, OptionExt.SomeIfNotNull(error)));
                }

                // Without metadata, cancellation and aggregate errors are thrown as they are, and
                // other errors are wrapped in PowerBiException.
                switch (error)
                {

                    case OperationCanceledException oce:
                        throw oce;
                    case AggregateException ae:
                        throw ae;
                    case PowerBiGeneralException gpe:
                        throw new PowerBiException($"Power BI service returned an error {gpe.ErrorCode}: {gpe.Message}", gpe);
                    default:
                        throw new PowerBiException("Power BI driver failed to process the data.", error);
                }
            }
        }

        /// <summary>
        /// Builds the "PushRows" field with one cell per dataset row. The first rowCount rows get
        /// the text "1", and the rest get an error cell that carries the exception message, or an
        /// empty message when there is no error. Example: 5 rows, rowCount 3 and error "timeout"
        /// give "1", "1", "1", then two error cells "timeout".
        /// </summary>
        Field PushRowsMetadata(Dataset dataset, int rowCount, FSharpOption<Exception> error)
        {
            if (dataset.RowsCount == 0)
            {
                return Morph.DataServices.FieldModule.createZeroLengthColumn("PushRows");
            }
            else
            {
                var columnBuilder = new ColumnBuilder("PushRows");
                var rowCell = Cell.NewText("1");
                for (int i = 0; i < rowCount; i++)
                {
                    columnBuilder.Add(rowCell);
                }
                var errorCell =
                    Cell.NewError(
                        Morph.FSContracts.OptionExt.Match(error,
                        ex => ex.Message,
                        () => "")
                    );
                for (int i = rowCount; i < dataset.RowsCount; i++)
                    columnBuilder.Add(errorCell);


                return columnBuilder.ToField();
            }
        }

        /// <summary>
        /// Writes {"rows":[...]} starting at startIndex and returns the number of rows written. It
        /// stops at the item limit, at the end of the dataset, or once the stream reaches
        /// sizeLimit. Example: startIndex 20000, limit 10000 and 25000 rows give an end index of
        /// 25000, so at most 5000 rows are written.
        /// </summary>
        static int writeChunk(Dataset dataset, JsonTextWriter jsonWriter, int startIndex, int itemCountLimit, Stream stream, long sizeLimit)
        {
            int written = 0;

            int itemCount = startIndex + itemCountLimit;
            if (itemCount > dataset.RowsCount)
            {
                itemCount = dataset.RowsCount;
            }



            jsonWriter.WriteStartObject();
            jsonWriter.WritePropertyName("rows");
            jsonWriter.WriteStartArray();

            for (int i = startIndex; i < itemCount; i++)
            {
                writeRow(dataset.Columns, jsonWriter, i);
                written++;
                // The size check comes after the row is written, so a chunk can pass sizeLimit by
                // up to one row; that overshoot falls within the reserves subtracted in
                // PushRowsAsync. The check also means every chunk holds at least one row, so the
                // loop in PushRowsAsync keeps advancing.
                if (stream.Position >= sizeLimit)
                {
                    break;
                }
            }

            jsonWriter.WriteEndArray();
            jsonWriter.WriteEndObject();

            // Flushing pushes the JSON writer's and the StreamWriter's buffered text into the
            // stream before PushRowsAsync sends it.
            jsonWriter.Flush();

            return written;
        }

        /// <summary>
        /// Writes one row as a JSON object keyed by column name. Text and Boolean cells are written
        /// as they are, whatever the column type. A Number cell is converted according to the
        /// column type, and any other cell kind throws NotImplementedException.
        /// </summary>
        static void writeRow(DatasetColumn[] columns, JsonTextWriter writer, int rowIndex)
        {
            bool written = false;

            writer.WriteStartObject();
            {
                for (int c = 0; c < columns.Length; ++c)
                {
                    var column = columns[c];
                    var cell = column.Cells[rowIndex];

                    if (cell.IsText)
                    {
                        writer.WritePropertyName(column.Name);
                        writer.WriteValue((cell as Cell.Text).Item);
                        written = true;
                    }
                    else if (cell.IsBoolean)
                    {
                        writer.WritePropertyName(column.Name);
                        writer.WriteValue((cell as Cell.Boolean).Item);
                        written = true;
                    }
                    else if (cell.IsNumber)
                    {
                        writer.WritePropertyName(column.Name);

                        // Number cells are accepted only for Datetime, Double, Int64 and Decimal
                        // columns; for example, a number in a String column throws
                        // NotImplementedException.
                        switch (column.Type)
                        {
                            case PowerBiColumnType.Datetime:
                                var time = ContractsUtil.CellToDateTime(cell as Cell.Number);

                                writer.WriteValue(time);
                                break;
                            case PowerBiColumnType.Double:
                                writer.WriteValue((cell as Cell.Number).Item);
                                break;
                            case PowerBiColumnType.Int64:
                                // The cast to long truncates toward zero, so 3.9 is sent as 3.
                                writer.WriteValue((long)(cell as Cell.Number).Item);
                                break;
                            case PowerBiColumnType.Decimal:
                                writer.WriteValue((cell as Cell.Number).Item);
                                break;

                            default:
                                throw new NotImplementedException();
                        }

                        written = true;
                    }
                    else if (cell.IsNothing)
                    {
                        if (!written)
                        {
                            writer.WritePropertyName(column.Name);
                            writer.WriteNull();
                            written = true;
                        }
                    }
                    else
                    {
                        throw new NotImplementedException();
                    }
                }
            }
            writer.WriteEndObject();
        }
    }
}
