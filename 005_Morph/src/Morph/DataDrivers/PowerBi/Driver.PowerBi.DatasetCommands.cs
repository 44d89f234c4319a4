/*
 * Imports Power BI data by running DAX queries and exports rows into Power BI push datasets
 * through the REST client. Import pages through the results with limit/offset when the query
 * supports it. Each JSON row property is turned into a typed cell of a keyed proto dataset. Export
 * builds a DatasetDescriptor from the request and validates it. It then finds or creates the
 * target push dataset and tables, and posts rows as JSON chunks kept under the request size limit,
 * refreshing the access token when it expires. Each public entry point gets a token and creates
 * its own PowerBiClient, which it passes to the private helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Globalization;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Net.Http;
using System.Text;
using System.IO;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Morph.CSContracts.Util;
using Morph.DataDrivers.PowerBi.Client.Dto;
using Morph.DataDrivers.PowerBi.Model;
using Morph.DataDrivers.PowerBi.Requests;
using Morph.FSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts;
using Morph.DataServices;
using Morph.DataDrivers.Common;
using Morph.DataDrivers.Common.ProtoDataset;
using Morph.DataDrivers.PowerBi.Client;
using Morph.DataDrivers.PowerBi.Driver;
using Morph.DataDrivers.RestApi.Model;
using static Morph.DataDrivers.PowerBi.Client.PowerBiClient;

namespace Morph.DataDrivers.PowerBi
{
	public sealed class PowerBiDatasetCommandDriver : PowerBiDriverBase
	{

		#region -- Declarations ---
		/// <summary>
		/// 16 MiB, which is 16,777,216 bytes. ExportDatasetChunkedAsync derives the per-chunk byte
		/// limit from this by subtracting buffer space and an estimate of one row's size.
		/// </summary>
		static readonly long MaxRequestLength = 16L * 1024L * 1024L;  // actually is slightly less than 16MB

		/// <summary>
		/// Buffer size of each chunk's StreamWriter. Text still held in that buffer is not yet
		/// counted in the MemoryStream position that WriteChunk checks, so twice this value is
		/// reserved from the byte limit.
		/// </summary>
		const int StreamBufferSize = 8192;

		/// <summary>
		/// Rows requested per DAX page during import. A Limit that leaves fewer rows remaining
		/// shrinks the last page.
		/// </summary>
		const long ImportPageSize = 100000L;

		/// <summary>
		/// Optional table prefix and brackets around a column name; used by Replace to strip them
		/// from query result column names.
		/// </summary>
		static readonly Regex ColumnNameRegex =
				new Regex(@"^[^\[]*\[(?<GoodName>.*)\]$", RegexOptions.Compiled);

		/// <summary>
		/// Limits the number of rows to be inserted in one HTTP request.
		/// This is to avoid "Request entity too large" errors because HTTP requests
		/// exceeding approximately 16 megabytes are rejected with this error.
		/// </summary>
		public int ChunkItemCount { get; set; } = 10000;
		/// <summary>
		/// Timeout given to every PowerBiClient created here, for import as well as export.
		/// </summary>
		public TimeSpan ChunkExportTimeout { get; set; } = TimeSpan.FromSeconds(120);
		#endregion
		#region -- Constructors and factories ---
		public PowerBiDatasetCommandDriver(PowerBiDataConnector powerBiDataConnector) :
			base(powerBiDataConnector)
		{ }
		#endregion
		#region -- Functions ----
		/// <summary>
		/// Runs a row-count DAX query for the table and reads "[Value]" from the first returned
		/// row. First() throws if the result has no rows.
		/// </summary>
		async Task<long> GetTableRowCountAsync(PowerBiClient client, ResolvedWorkspaceId workspace,
			string datasetId, string tableName, CancellationToken cancellationToken)
		{
			var countQuery = new DaxQuery.EvaluateRowCount(tableName);
			var response = await ExecuteQueryAsync(
				client, workspace, datasetId, countQuery, cancellationToken);
			// we know how query is look like and what is in the response
			return response.First().Value<long>("[Value]");
		}

		/// <summary>
		/// Turns the DaxQuery into a request DTO and executes it against the dataset. A failed
		/// response or null data raises PowerBiException. Otherwise the row tokens are selected
		/// from the response with a JSON path taken from StringResolver.
		/// </summary>
		static async Task<IEnumerable<JToken>> ExecuteQueryAsync(PowerBiClient client, ResolvedWorkspaceId workspace,
			string datasetId, DaxQuery query, CancellationToken cancellationToken)
		{
			var executeQueryRequest = PowerBiExecuteQueryRequestDto.FromDaxQuery(query);
			var response = await client.DatasetClient.ExecuteQueryAsync(
				workspace.WorkspaceGuid, datasetId, executeQueryRequest, cancellationToken);
			if (!response.IsSucceed)
			{
				throw new PowerBiException("Failed to execute query: " + response.Error.Message, response.Error);
			}
			if (response.Data == null)
			{
				throw new PowerBiException("Server returned an empty query result", null);
			}
			return response.Data.SelectTokens(StringResolver.Lookup(-1523479061));
		}

		public async Task<Field[]> ImportDatasetAsync(ImportDatasetRequest request, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();
			var datasetName = request.DatasetName.PrepareDatasetName();
			var authResult =
				await AzureAuthenticator.GetAccessTokenAsync(cancellationToken);
			var accessToken = authResult;
			var kpd = new KeyedProtoDataset();
			using var client = new PowerBiClient(
				accessToken, ChunkExportTimeout);
			var workspace = await ResolveWorkspaceOrFailAsync(client, request.WorkspaceId, cancellationToken);

			var md = await GetDatasetByNameOrNullAsync(client, workspace.WorkspaceGuid,
				request.DatasetName, cancellationToken);
			if (md == null) throw new Exception("Dataset \"" + datasetName + "\" is not found in workspace \"" + request.WorkspaceId + "\"");

			// Rows read so far across all pages. It is both the offset of the next page and the
			// counter checked against Limit.
			long offset = 0;
			bool hasMore;
			do
			{
				// Example: with Limit 250000 and offset 200000, the page size is min(100000,
				// 50000) = 50000.
				var pageSize = request.Limit.HasValue
					? Math.Min(ImportPageSize, request.Limit.Value - offset)
					: ImportPageSize;
				// A query that cannot take limit/offset runs unchanged, and only once, because the
				// loop condition also requires ICanLimitOffset.
				var query = request.Query is DaxQuery.ICanLimitOffset limitable
					? limitable.WithLimitOffset(offset, pageSize)
					: request.Query;
				var pageRowCount = 0;

				foreach (var row in await ExecuteQueryAsync(client, workspace, md.Id, query, cancellationToken))
				{
					foreach (var prop in row.Children<JProperty>())
					{
						// Keeps only the GoodName group, removing brackets and the table
						// prefix from names like Table[Column].
						var propName = ColumnNameRegex.Replace(prop.Name, "${GoodName}"); // remove "[", "]" and table name from column name
						var val = prop.Value;
						// A value that fails to convert becomes an error cell for that column, so
						// one bad cell does not abort the import.
						try
						{
							// Value returns the value cast as the given type. Type argument can be Json.NET supported primitive types or types implicitly castable from token's value type.
							switch (val.Type)
							{
								case JTokenType.Null:
									kpd.AddNothing(propName);
									break;
								case JTokenType.Boolean:
									kpd.Add(propName, val.Value<bool>());
									break;
								// JSON integers are stored as decimal cells.
								case JTokenType.Integer:
									kpd.Add(propName, val.Value<decimal>());
									break;
								case JTokenType.Float:
									kpd.AddDouble(propName, val.Value<double>(), false);
									break;
								case JTokenType.String:
									kpd.Add(propName, val.Value<string>());
									break;
								case JTokenType.Date:
									var d = val.Value<DateTime>();
									// Dates before 1900 are kept as invariant "yyyy-MM-dd" text
									// instead of date cells, e.g. 1899-12-30 becomes the string
									// "1899-12-30".
									if (d.Year < 1900)
									{
										kpd.Add(propName, d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
									}
									else
									{
										kpd.Add(propName, d, ColumnFormat.Date);
									}
									break;
								// Any other token type, such as an array or object, is passed to
								// AddParse as its JSON text.
								default:
									kpd.AddParse(propName, val.ToString());
									break;
							}
						}
						catch (Exception ex)
						{
							kpd.AddError(propName, ex.Message);
						}
					}
					// Closes the row after all of its properties have been added, so every query
					// row yields one dataset row.
					kpd.CompleteRow();
					offset++;
					pageRowCount++;
				}

				// An empty page stops paging, and so does reaching Limit. With Limit 100000, one
				// full page sets offset to 100000 and the loop ends without issuing an extra empty
				// query.
				hasMore = pageRowCount != 0;
				if (request.Limit.HasValue && offset >= request.Limit.Value)
				{
					hasMore = false;
				}
			}
			while (request.Query is DaxQuery.ICanLimitOffset && hasMore);

			// A null dataset from ToDataset is returned as an empty field array.
			return kpd.ToDataset(cancellationToken) ?? Array.Empty<Field>();
		}

		public async Task<Field[]> ExportDatasetAsync(ExportDatasetRequest request, CancellationToken cancellationToken)
		{
			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}
			cancellationToken.ThrowIfCancellationRequested();
			var authResult =
				await AzureAuthenticator.GetAccessTokenAsync(cancellationToken);
			var accessToken = authResult;
			var tableName = request.TableName.PrepareTableName();
			var datasetName = request.DatasetName.PrepareTableName();
			// Pairs the requested columns with the incoming dataset under the prepared table name.
			// The validator then checks the result before any network call.
			var datasetRows = DatasetDescriptor.FromPowerBi(tableName, request.Columns, request.Dataset);
			ExportDatasetPrevalidator.ValidateDataset(datasetRows, cancellationToken);
			// With no rows, no client is created and nothing is sent. If results are collected,
			// the appended field comes from a zero-row descriptor and is therefore zero-length.
			if (datasetRows.GetRowCount() > 0)
			{
				using var client = new PowerBiClient(accessToken, ChunkExportTimeout);
				var workspace =
					await ResolveWorkspaceOrFailAsync(client, request.WorkspaceId, cancellationToken);

				try
				{
					// Sends a single-table schema. UpdateTableSchema controls whether existing
					// tables get their schema rewritten, and CreateDatasetIfDoesntExist controls
					// whether a missing dataset is created.
					var datasetId = await DoPushAsync(
						client, workspace, datasetName, new[]
						{
							new PowerBiTableSchema
							{
								Name = datasetRows.GetName(),
								Columns = request.Columns.ToList()
							}
						}, request.UpdateTableSchema, request.CreateDatasetIfDoesntExist,
						cancellationToken);

					var totalAdded = await ExportDatasetChunkedAsync(client, datasetRows,
						workspace.WorkspaceGuid, datasetId, request.CollectResults, cancellationToken);

					var rawfields = request.Dataset.Fields;
					// totalAdded is Some only when CollectResults was passed to the chunked
					// export, but both are checked before appending.
					if (request.CollectResults && OptionExt.IsSome(totalAdded))
					{
						rawfields = DatasetModule.AppendField(totalAdded.Value, rawfields);
					}

					return rawfields;
				}
				catch (PowerBiUnauthorizedException ex)
				{
					throw new PowerBiException($"Workspace \"{request.WorkspaceId}\" was not found or you have no required permissions", ex);
				}
			}
			var datasetFields = request.Dataset.Fields;
			if (request.CollectResults)
			{
				datasetFields = DatasetModule.AppendField(
					CreateDatasetFieldForInsertedRows(datasetRows, 0, FSharpOption<Exception>.None), datasetFields);
			}

			return datasetFields;
		}

		/// <summary>
		/// Looks up datasets in the workspace by case-insensitive name and returns the id to push
		/// rows into. With no match, it creates the dataset if allowed. With exactly one match,
		/// that dataset must have the Add Rows API enabled and already contain every schema table.
		/// With several matches, it throws.
		/// </summary>
		async Task<string> DoPushAsync(PowerBiClient client, ResolvedWorkspaceId workspace,
			string datasetName, IEnumerable<PowerBiTableSchema> schema, bool allowCreateTable, bool allowCreateDataset,
			CancellationToken cancellationToken)
		{
			if (workspace == null)
			{
				throw new ArgumentNullException(nameof(workspace));
			}
			// A response with no list value becomes an empty array and is handled as dataset not
			// found.
			var datasetMetadata =
				(await GetResultOrFail(client, ctx => ctx.DatasetClient.GetDatasetsListAsync(
					workspace.WorkspaceGuid, cancellationToken), cancellationToken))
					.Value?.Where(ctx => string.Equals(ctx.Name,
						datasetName, StringComparison.InvariantCultureIgnoreCase))
					.ToArray() ?? Array.Empty<DatasetMetadataDto>();
			if (datasetMetadata.Length == 0)
			{
				if (!allowCreateDataset)
				{
					throw new Exception($"Dataset \"{datasetName}\" was not found in workspace \"{workspace.WorkspaceId}\"");
				}
				return (await CreateAndPopulateTablesAsync(client, workspace.WorkspaceGuid, datasetName,
					schema, cancellationToken)).Id;
			}
			else if (datasetMetadata.Length == 1)
			{
				var destinationDataset = datasetMetadata[0] ?? throw new ArgumentNullException(nameof(datasetMetadata));
				if (!destinationDataset.AddRowsApiEnabled)
				{
					throw new Exception("Destination dataset has disabled Add Row API\n\n");
				}
				var datasetTablesList =
					await GetResultOrFail(client, ctx => ctx.DatasetClient.GetTablesAsync(
						workspace.WorkspaceGuid, destinationDataset.Id, cancellationToken), cancellationToken);

				// All tables are checked for existence before any table is rewritten, so a missing
				// table stops the export before changes are made.
				foreach (var schemaTable in schema)
				{
					if (datasetTablesList.Value.All(dstTable =>
						!string.Equals(dstTable.Name, schemaTable.Name,
							StringComparison.OrdinalIgnoreCase)))
					{
						throw new Exception($"Table \"{schemaTable.Name}\" was not found in dataset \"{datasetName}\" in workspace \"{workspace.WorkspaceId}\"");
					}
				}
				// Only when allowed, each existing table's schema is replaced through
				// PutTableAsync with the requested columns.
				if (allowCreateTable)
				{
					foreach (var schemaTable in schema)
					{
						await CreateTableAsync(client, workspace.WorkspaceGuid, destinationDataset.Id, schemaTable, cancellationToken);
					}
				}
				return destinationDataset.Id;
			}
			else
			{
				throw new Exception("Found multiple datasets with the same name on the server");
			}
		}

		/// <summary>
		/// Builds a table PUT request with visible columns whose types are mapped by
		/// GetPowerBIDataType. An unmapped column type throws before any request is sent. The
		/// result comes from GetResultOrFail.
		/// </summary>
		async Task<string> CreateTableAsync(PowerBiClient client,
			FSharpOption<Guid> workspaceGuid, string datasetId, PowerBiTableSchema schema,
			CancellationToken cancellationToken)
		{
			if (schema == null)
			{
				throw new ArgumentNullException(nameof(schema));
			}
			var createTableRequest = new PutDatasetTableRequestDto
			{
				Name = schema.Name,
				Columns = schema.Columns.Select(ctx => new Column
				{
					IsHidden = false,
					Name = ctx.Name,
					DataType = GetPowerBIDataType(ctx.ColumnType)
				}).ToList()
			};
			return await GetResultOrFail(client, ctx => ctx.DatasetClient.PutTableAsync(workspaceGuid, datasetId,
				createTableRequest, cancellationToken), cancellationToken);
		}

		/// <summary>
		/// Posts a new Push-mode dataset holding the schema tables and their visible columns. Only
		/// schemas are sent here. Rows are pushed afterwards by ExportDatasetChunkedAsync.
		/// </summary>
		async Task<PostDatasetResponseDto> CreateAndPopulateTablesAsync(PowerBiClient client,
			FSharpOption<Guid> workspaceGuid, string datasetName,
			IEnumerable<PowerBiTableSchema> schema, CancellationToken cancellationToken)
		{
			if (string.IsNullOrWhiteSpace(datasetName)) throw new ArgumentException("datasetName uninitialized", nameof(datasetName));
			var createDatasetRequest = new PostDatasetRequestDto
			{
				DefaultMode = DefaultMode.Push,
				Name = datasetName,
				Tables = schema.Select(ctx =>
					new Table {
						Name = ctx.Name,
						Columns = ctx.Columns.Select(column => new Column
						{
							IsHidden = false,
							Name = column.Name,
							DataType = GetPowerBIDataType(column.ColumnType)
						}).ToList()
						}
				).ToList()
			};

			return await GetResultOrFail(client, ctx => ctx.DatasetClient.PostDatasetAsync(
				workspaceGuid, createDatasetRequest, cancellationToken), cancellationToken);
		}

		/// <summary>
		/// One-to-one mapping from the driver's column types to the DTO data types. Any other value
		/// throws NotImplementedException.
		/// </summary>
		DataType GetPowerBIDataType(PowerBiColumnType columnType)
		{
			// get PowerBi data type
			switch (columnType)
			{
				case PowerBiColumnType.Boolean: return DataType.Bool;
				case PowerBiColumnType.DateTime: return DataType.Datetime;
				case PowerBiColumnType.Decimal: return DataType.Decimal;
				case PowerBiColumnType.Double: return DataType.Double;
				case PowerBiColumnType.Int64: return DataType.Int64;
				case PowerBiColumnType.String: return DataType.String;
				default: throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Estimates the worst-case serialized size of one row. For each column it adds the UTF-8
		/// length of its format plus 2 bytes for ", ", then 16000 for string columns or 60
		/// otherwise; 3 bytes for "{}," are added at the end. Example: a String and an Int64 column
		/// with 5-byte formats give (5+2+16000)+(5+2+60)+3 = 16077.
		/// </summary>
		long GetRowsChunkSizeInBytes(DatasetDescriptor dataset)
		{
			if (dataset == null) throw new ArgumentNullException(nameof(dataset));
			var result = 0L;
			foreach (var column in dataset.GetColumns())
			{
				result += Encoding.UTF8.GetBytes(column.GetFormat()).Length;
				result += Encoding.UTF8.GetBytes(", ").Length;               // comma
				// add estimation of string length
				result += column.GetColumnType() == PowerBiColumnType.String ? 16000 : 60;
			}
			result += Encoding.UTF8.GetBytes("{},").Length; // comma
			return result;
		}

		async Task<FSharpOption<Field>> ExportDatasetChunkedAsync(PowerBiClient client, DatasetDescriptor dataset,
				FSharpOption<Guid> workspaceGuid, string datasetId, bool addCreatedField, CancellationToken cancellationToken)
		{
			var itemsProcessed = 0;
			var bufferSize = StreamBufferSize;
			// With a 16077-byte row estimate: 16777216 - 16384 - 16077 - 20 = 16744735. One row's
			// estimate is reserved because WriteChunk checks the size only after a row is written,
			// so the row that crosses the limit must still fit.
			var maxChunkLengthInBytes = ((long)MaxRequestLength) - (bufferSize * 2) - GetRowsChunkSizeInBytes(dataset) - 20;

			try
			{
				// itemsProcessed grows only after a successful push. A chunk whose push fails with
				// an expired token is therefore rebuilt from the same row and sent again.
				while (itemsProcessed < dataset.GetRowCount())
				{
					// PowerBI HTTP requests have a maximum size of roughly 16MB, so we need to split the data into chunks
					// that don't exceed this amount.
					using (MemoryStream ms = new MemoryStream()) // create for each chunk because of serialization only trick
					{
						using (StreamWriter sw = new StreamWriter(ms, Encoding.UTF8, bufferSize))
						using (JsonTextWriter jw = new JsonTextWriter(sw))
						{
							// Returns the number of rows actually written, which is less than
							// ChunkItemCount when the byte limit is reached first.
							var itemCountInMemoryLimit = PowerBiDatasetCommandDriver.WriteChunk(dataset, jw, itemsProcessed, ChunkItemCount, ms, maxChunkLengthInBytes);
							var response = await client.DatasetClient.PushRowsAsync(
								workspaceGuid, datasetId, dataset.GetName(), ms,
								cancellationToken);
							if (response.IsSucceed)
							{
								itemsProcessed += itemCountInMemoryLimit;
							}
							else if (response.Error is PowerBiTokenExpiredException)
							{
								// After an expired token, a new token is set on the same client
								// and the loop repeats the same chunk.
								var authResult2 =
									await AzureAuthenticator.GetAccessTokenAsync(
										cancellationToken);
								var accessToken = authResult2;
								client.SetAccessToken(accessToken);
							}
							else
							{
								// Any other push error is thrown here and handled by the catch
								// blocks below.
								throw response.Error;
							}
						}
					}
				}

				if (addCreatedField)
				{
					return FSharpOption<Field>.Some(CreateDatasetFieldForInsertedRows(dataset,
						itemsProcessed, FSharpOption<Exception>.None));
				}

				return FSharpOption<Field>.None;

			}
			catch (PowerBiUnauthorizedException)
			{
				// Unauthorized errors pass through unchanged so that ExportDatasetAsync can wrap
				// them with the workspace message.
				throw;
			}
			catch (Exception ex)
			{
				// When results are collected, any other failure, cancellation included, becomes a
				// result field instead of an exception. Rows before itemsProcessed are marked as
				// inserted, and the rest get error cells carrying the exception message.
				if (addCreatedField)
				{
					return FSharpOption<Field>.Some(CreateDatasetFieldForInsertedRows(dataset,
						itemsProcessed, OptionExt.SomeIfNotNull(ex)));
				}
				// Without result collection, cancellation and aggregate exceptions are rethrown as
				// they are.
				if (ex is OperationCanceledException or AggregateException)
				{
					throw;
				}

				if (ex is PowerBiGeneralException)
				{
					var powerBiGeneralException = ex as PowerBiGeneralException;
					// The error code is added to the message only when it is non-empty and the
					// server message does not already contain it.
					if (string.IsNullOrEmpty(powerBiGeneralException.ErrorCode) || powerBiGeneralException.Message.Contains(powerBiGeneralException.ErrorCode))
					{
						throw new PowerBiException(
						"Server returned error during export table. Please see inner exception for details.", powerBiGeneralException);
					}
					else
					{

						var data = powerBiGeneralException;
						throw new PowerBiException($"Server returned error with error code \"{data.ErrorCode}\" during export table. Please see inner exception for details.", data);
					}

				}
				throw new PowerBiException("Server returned error during export table. Please see inner exception for details.", ex);
			}
		}

		/// <summary>
		/// Writes {"value":[...]} holding rows from rowFrom up to min(rowFrom + count, row count).
		/// It stops after the first row that brings the stream position to the limit and returns
		/// the number of rows written. Example: rowFrom 20000, count 10000, 25000 rows gives at
		/// most 5000 rows.
		/// </summary>
		static int WriteChunk(DatasetDescriptor dataset, JsonTextWriter jsonTextWriter, int rowFrom, int count, Stream stream, long limit)
		{
			int itemsAdded = 0;
			int rowTo = rowFrom + count;
			if (rowTo > dataset.GetRowCount())
			{
				rowTo = dataset.GetRowCount();
			}

			jsonTextWriter.WriteStartObject();
			jsonTextWriter.WritePropertyName("value");
			jsonTextWriter.WriteStartArray(); //"value": [
			for (var r = rowFrom; r < rowTo; r++)
			{
				WriteJsonToStreamAsRow(dataset.GetColumns(), jsonTextWriter, r);
				itemsAdded++;
				if (stream.Position >= limit)
				{
					break;
				}
			}
			jsonTextWriter.WriteEndArray();
			jsonTextWriter.WriteEndObject();
			// Flushes the writers so the complete JSON is in the MemoryStream before it is pushed.
			jsonTextWriter.Flush();
			return itemsAdded;
		}

		/// <summary>
		/// Writes one row as a JSON object keyed by column name. Text and boolean cells are written
		/// directly. Number cells are written according to the column type, and empty cells are
		/// mostly omitted.
		/// </summary>
		static void WriteJsonToStreamAsRow(ColumnMetadata[] columns, JsonTextWriter jsonWriter, int row)
		{
			var hasNotNulls = false;
			jsonWriter.WriteStartObject(); // {
			for (var colIndex = 0; colIndex < columns.Length; colIndex++)
			{
				var column = columns[colIndex];
				var cell = column.GetColumn()[row];
				if (cell.IsText)
				{
					jsonWriter.WritePropertyName(column.GetName());
					jsonWriter.WriteValue(((Cell.Text)cell).Item);
					hasNotNulls = true;
				}
				else if (cell.IsBoolean)
				{
					jsonWriter.WritePropertyName(column.GetName());
					jsonWriter.WriteValue(((Cell.Boolean)cell).Item);
					hasNotNulls = true;
				}
				else if (cell.IsNumber)
				{
					jsonWriter.WritePropertyName(column.GetName());
#pragma warning disable CS8524 // The switch expression does not handle some values of its input type (it is not exhaustive) involving an unnamed enum value.
					switch (column.GetColumnType())
#pragma warning restore CS8524 // The switch expression does not handle some values of its input type (it is not exhaustive) involving an unnamed enum value.
					{
						case PowerBiColumnType.DateTime:
							// A number that CellToDateTime cannot turn into a date comes back as
							// null and is written as JSON null.
							DateTime? value = ContractsUtil.CellToDateTime((Cell.Number)cell);
#pragma warning disable CS8629 // Nullable value type may be null.
							jsonWriter.WriteValue(value);
#pragma warning restore CS8629 // Nullable value type may be null.
							break;
						case PowerBiColumnType.Double:
							jsonWriter.WriteValue(((Cell.Number)cell).Item);
							break;
						case PowerBiColumnType.Int64:
							// The cast truncates toward zero, so 2.9 is sent as 2.
							jsonWriter.WriteValue((long)((Cell.Number)cell).Item);
							break;
						case PowerBiColumnType.Decimal:
							jsonWriter.WriteValue(((Cell.Number)cell).Item);
							break;
						default:
							throw new NotImplementedException();
					};
					hasNotNulls = true;
				}
				else if (cell.IsNothing)
				{
					// In JSON null means null.
					// In PowerBi there is no difference between null and absent value.
					// "If a column is nullable, the values can be either null or absent — both the same".
					// Therefore we should not return null as a presentation of empty Cell (Nothing).
					// So we just skip group of empty items at the end of row and write JSON string anyway
					// (in case we already have some cells with actual value in the row).
					// If there are only empty cell in the row, then write null to JSON.
					if (!hasNotNulls)
					{
						// Only an empty cell that comes before any written property produces a
						// null; all later empty cells are skipped. Example: [Nothing, Nothing, 5]
						// becomes {"A":null,"C":5}, and [5, Nothing] becomes {"A":5}.
						jsonWriter.WritePropertyName(column.GetName());
						jsonWriter.WriteNull();
						hasNotNulls = true;
					}
				}
				else
				{
					// Any other cell kind, such as an error cell, throws NotImplementedException.
					throw new NotImplementedException();
				}
			}
			jsonWriter.WriteEndObject();  // }
		}
		/// <summary>
		/// Builds the result column with one cell per dataset row. The first insertedRows cells
		/// hold a fixed text, and the remaining cells hold an error with the exception message, or
		/// "Unknown error" when there is none. Example: 10 rows with 7 inserted give 7 text cells
		/// and 3 error cells. A zero-row dataset gives a zero-length column with the same name.
		/// </summary>
		Field CreateDatasetFieldForInsertedRows(DatasetDescriptor dataset, int insertedRows, FSharpOption<Exception> exception)
		{
			if (dataset.GetRowCount() == 0)
			{
				// empty table - zero length column is in fact a [] in Dax
				return FieldModule.createZeroLengthColumn(StringResolver.Lookup(-1523321752));
			}
			var createdFieldColumnBuilder = new ColumnBuilder(StringResolver.Lookup(-1523321752));
			var createdFieldCell = Cell.NewText(StringResolver.Lookup(-1523322555));
			for (var i = 0; i < insertedRows; i++)
			{
				createdFieldColumnBuilder.Add(createdFieldCell);
			}

			var createdFieldErrorCell
				= Cell.NewError(OptionExt.Match(
					exception, ctx => ctx.Message, () => "Unknown error"));

			for (var i = insertedRows; i < dataset.GetRowCount(); i++)
			{
				createdFieldColumnBuilder.Add(createdFieldErrorCell);
			}

			return createdFieldColumnBuilder.ToField();
		}
		#endregion
	}
}
