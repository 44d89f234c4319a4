/*
 * Loads dataset rows into an existing BigQuery table. ExecuteAsync rewrites TIME column mappings
 * so they are written as text, has BulkExportCsvWriter write the mapped columns to a temporary CSV
 * file, then uploads that file as a load job against the target table's schema. The write and the
 * upload run together under the connector's export timeout through TaskUtil.AddTimeout, with
 * BulkExportTimeoutException as the timeout error. The temporary file is deleted on every exit
 * path. Cancellation is passed on to the running BigQuery job.
 */
using Google.Apis.Bigquery.v2.Data;
using Google.Cloud.BigQuery.V2;
using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database.BulkExport;
using Morph.DataDrivers.Database.DataReaders;
using Morph.DataDrivers.Database.Helpers;
using Morph.FSContracts;

namespace Morph.DataDrivers.Database;

public class BigQueryBulkExporter : IBulkExporter
{
    private readonly BigQueryDataConnector connector;
    private readonly DbTable targetTable;
    private readonly int exportTimeoutInSeconds;
    private readonly BulkExportCsvWriter csvWriter;

    public BigQueryBulkExporter(BigQueryDataConnector connector, DbTable targetTable)
    {
        if (connector == null)
            throw new ArgumentNullException(nameof(connector));
        // The table's schema becomes the BigQuery dataset id in UploadAsync, so a table without
        // one is rejected here.
        if (targetTable.IsSchemaEmpty)
            throw new Exception(RS.DbSchemaIsMissing);

        this.connector = connector;
        this.targetTable = targetTable;
        exportTimeoutInSeconds = connector.ExportTimeout;
        csvWriter = new BulkExportCsvWriter(RS.BigQueryDateFormat, RS.BigQueryTimestampFormat);
    }

    public async Task<string[]> ExecuteAsync(Dataset dataset, DbColumnMapping[] columnMappings, CancellationToken cancellationToken)
    {
        // The dataset may have more columns than there are mappings, but not fewer, because each
        // mapping picks a dataset field by index.
        if (dataset.Width < columnMappings.Length)
            throw new SystemFailureException(RS.NumberOfDatasetColumnsMustBeEqualToColumnMappings_Error);

        // This must run before the CSV is written, because the writer chooses its date or
        // timestamp format from the mapping's column type.
        columnMappings = Array.ConvertAll(columnMappings, ConvertNativeTypeToString);

        var tempFilePath = FileSystemUtil.GetRandomFileName(ConnectorFieldConverterStub.StubExtension, true);
        try
        {
            // A value of -1 is passed through unchanged instead of being scaled to -1000. Other
            // values are converted from seconds to milliseconds, so 300 becomes 300000.
            var waitTime = exportTimeoutInSeconds == -1 ? -1 : exportTimeoutInSeconds * 1000;
            await TaskUtil.AddTimeout(
                _cancellationToken => ExecuteInternalAsync(tempFilePath, dataset, columnMappings, _cancellationToken),
                waitTime,
                new BulkExportTimeoutException(),
                true,
                cancellationToken);
        }
        finally
        {
            // Runs after success, failure, timeout or cancellation alike.
            FileSystemUtil.DeleteTempFileIfExists(tempFilePath, true);
        }

        // The exporter never reports per-row messages, so it always returns an empty array.
        return Array.Empty<string>();
    }

    private async Task ExecuteInternalAsync(string tempFilePath, Dataset dataset, DbColumnMapping[] columnMappings, CancellationToken cancellationToken)
    {
        csvWriter.WriteCsv(tempFilePath, dataset, columnMappings, cancellationToken);

        await UploadAsync(tempFilePath, columnMappings, cancellationToken);
    }

    /// <summary>
    /// Reads the live table schema and keeps only the mapped columns, in mapping order, so the
    /// upload schema lines up with the CSV columns. A mapped name missing from the table makes the
    /// dictionary lookup throw.
    /// </summary>
    private async Task<TableSchema> GetTargetTableAsync(BigQueryClient client, TableReference dataTableReference, DbColumnMapping[] columnMappings, CancellationToken cancellationToken)
    {
        var tableSchema = await BigQueryMetadataReader.GetTableSchemaAsync(client, dataTableReference, cancellationToken);

        var dataColumns = tableSchema.Fields.ToDictionary(x => x.Name, x => x);
        var tableFieldSchemas = Array.ConvertAll(columnMappings, m => dataColumns[m.DbColumnName]);
        return new TableSchema { Fields = tableFieldSchemas };
    }

    private async Task UploadAsync(string filePath, DbColumnMapping[] columnMappings, CancellationToken cancellationToken)
    {
        // Stops before a client is created if cancellation was already requested.
        cancellationToken.ThrowIfCancellationRequested();

        var googleCredential = connector.GetGoogleCredential();
        using (var client = BigQueryClient.Create(connector.ProjectId, googleCredential))
        {
            var dataTableReference = new TableReference
            {
                ProjectId = connector.ProjectId,
                DatasetId = targetTable.Schema,
                TableId = targetTable.Name
            };

            var bqTable = await GetTargetTableAsync(client, dataTableReference, columnMappings, cancellationToken);

            var uploadOptions = new UploadCsvOptions
            {
                Autodetect = false,
                SkipLeadingRows = 1,
                AllowQuotedNewlines = true,
                CreateDisposition = CreateDisposition.NeverCreate
            };
            using (var fileStream = FileSystemUtil.OpenFileForImport(filePath))
            {
                var job = await client.UploadCsvAsync(dataTableReference, bqTable, fileStream, uploadOptions, cancellationToken);

                // Cancelling the token asks BigQuery to cancel the job. The registration is
                // removed when this scope ends.
                using var _ = cancellationToken.Register(() => job.Cancel());
                // Polling gets no token, so after a cancel request it still waits for the job to
                // reach its final state.
                var completedJob = await job.PollUntilCompletedAsync();

                if (cancellationToken.IsCancellationRequested)
                {
                    var errors = completedJob.Status.Errors;
                    // A cancellation request is reported as OperationCanceledException only when
                    // the job's single error has the cancellation reason. Any other error falls
                    // through to ThrowOnAnyError.
                    if (errors != null && errors.Count == 1 && errors[0].Reason == RS.BigQueryImportCancellationReason)
                        cancellationToken.ThrowIfCancellationRequested();
                }

                completedJob.ThrowOnAnyError();
            }
        }
    }

    /// <summary>
    /// Only mappings whose native type is TIME are replaced. Field name and index stay the same,
    /// and the type becomes DateTimeForceTimeMode, which the CSV writer formats with the timestamp
    /// format.
    /// </summary>
    internal static DbColumnMapping ConvertNativeTypeToString(DbColumnMapping columnMapping)
    {
        if (columnMapping.DbColumn.NativeType != RS.NativeType.BigQuery.TIME)
            return columnMapping;

        return new DbColumnMapping(
            columnMapping.FieldName,
            columnMapping.FieldIndex,
            columnMapping.DbColumn.WithDbDataType(DbColumnType.DateTimeForceTimeMode));
    }
}
