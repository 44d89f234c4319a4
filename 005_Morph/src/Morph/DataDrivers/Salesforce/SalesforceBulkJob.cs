using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Integrators;
using Morph.FSContracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.Salesforce
{
    /// <summary>
    /// One ingest job of the Salesforce Bulk API 2.0, as SalesforceDriver's export passes run it: created for an
    /// object and operation, its rows uploaded as CSV, marked UploadComplete, polled, and its result lists read
    /// back (successfulResults or failedResults, CSV with the sf__ columns first). The requests go to the
    /// driver's service address, signed in with the connector's OAuth2 token.
    /// </summary>
    public sealed class SalesforceBulkJob : IDisposable
    {
        /// <summary>The API takes up to 150 MB of base64 per upload; a pass uploads up to 100 MB of CSV, as the API advises.</summary>
        private const int MaxUploadBytes = 100 * 1024 * 1024;

        private static readonly JsonSerializer EnumsAsNames = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new StringEnumConverter() } });

        private readonly SalesforceDriver driver;
        private readonly IntegratorRequestService service;

        public SalesforceBulkJob(SalesforceDataConnector connector, SalesforceDriver driver, HttpClient httpClient)
        {
            this.driver = driver ?? throw new ArgumentNullException(nameof(driver));
            service = IntegratorRequestService.ForClient(httpClient)
                                              .ConfigureAuth(a => a.UseOAuth2(connector).WithAccessTokenResilience(3))
                                              .NoThrottling()
                                              .UsingRfc2616RetryStrategy(3)
                                              .WithErrorService(new SalesforceErrorService());
        }

        public string JobId { get; private set; }

        private string JobUrl => driver.ServiceUri + "jobs/ingest/" + JobId;

        public async Task Create(OperationType operation, string objectName, string externalIdFieldName, CancellationToken token)
        {
            var job = new JobInfo { ObjectName = objectName, Operation = operation, ExternalIdFieldName = externalIdFieldName };
            var created = await service.PostRequest(driver.ServiceUri + "jobs/ingest").WithBody(JToken.FromObject(job, EnumsAsNames)).ExecuteGetJToken(token).ConfigureAwait(false);
            JobId = (string)created["id"];
        }

        /// <summary>
        /// Uploads the rows from <paramref name="firstRow"/> on, as many as one upload takes, and gives the
        /// number of rows sent so far. A column goes under its mapped Salesforce name (all columns under their
        /// own names when mapping automatically), the id column under Id, a polymorphic one under its
        /// relationship column.
        /// </summary>
        public async Task<int> UploadData(IList<Field> fields, string idFieldName, int firstRow, ExportDbColumnMappingMode columnMappingMode, NamePairCollection columnMappings,
            SalesforceDriver.PolymorphicFieldMapping[] polymorphicFieldMappings, CancellationToken token)
        {
            var columns = new List<(Field field, string header)>();
            foreach (var field in fields)
            {
                string header;
                if (field.Name == idFieldName)
                    header = "Id";
                else if (columnMappingMode == ExportDbColumnMappingMode.Explicit)
                    header = columnMappings?.FirstOrDefault(m => m.Name1 == field.Name)?.Name2;
                else
                    header = field.Name;
                var polymorphic = polymorphicFieldMappings?.FirstOrDefault(p => p.DatasetFieldName == field.Name);
                if (polymorphic.HasValue && polymorphic.Value.DatasetFieldName != null)
                    header = polymorphic.Value.ToSoqlColumnName();
                if (!string.IsNullOrEmpty(header))
                    columns.Add((field, header));
            }
            var csv = new StringBuilder(string.Join(",", columns.Select(c => CsvValue(c.header)))).Append('\n');
            int total = fields.Count == 0 ? 0 : fields[0].Length, row = firstRow;
            for (; row < total; row++)
            {
                token.ThrowIfCancellationRequested();
                var line = string.Join(",", columns.Select(c => CsvValue(c.field[row].IsNothing ? string.Empty : c.field[row].Content))) + "\n";
                if (row > firstRow && Encoding.UTF8.GetByteCount(line) + csv.Length > MaxUploadBytes)
                    break;
                csv.Append(line);
            }
            await service.PutRequest(JobUrl + "/batches")
                         .WithBody(new ContentCommand(new StringContent(csv.ToString(), Encoding.UTF8, "text/csv")))
                         .ExecuteGetHeaders(token).ConfigureAwait(false);
            return row;
        }

        public Task SetJobState(JobState state, CancellationToken token) =>
            service.CustomRequest(JobUrl, HttpMethod.Patch).WithBody(JToken.FromObject(new SetJobStateCommand { State = state }, EnumsAsNames)).ExecuteGetJToken(token);

        public async Task<JobInfoResult> GetJobInfo(CancellationToken token) =>
            (await service.GetRequest(JobUrl).ExecuteGetJToken(token).ConfigureAwait(false)).ToObject<JobInfoResult>();

        /// <summary>
        /// The job's successful (or failed) records as a dataset of text columns: the sf__ columns, then the
        /// uploaded ones; <paramref name="columns"/> keeps only the named ones (null keeps all).
        /// </summary>
        public async Task<Dataset> GetResultsAsDataset(IEnumerable<string> columns, bool failedRecords, CancellationToken token)
        {
            var rows = await GetResultRowsAsync(failedRecords, token).ConfigureAwait(false);
            var header = rows.Count == 0 ? new List<string>() : rows[0];
            var fields = header.Select((name, i) => new Field(name, new UncompressedColumn(rows.Skip(1).Select(r => i < r.Count ? Cell.NewText(r[i]) : Cell.Nothing).ToArray())))
                               .Where(f => columns == null || columns.Contains(f.Name));
            return new Dataset(fields.ToArray());
        }

        /// <summary>The sf__Error texts of the first <paramref name="count"/> failed records.</summary>
        public async Task<IEnumerable<string>> GetFailedRecordErrors(int count, CancellationToken token)
        {
            var rows = await GetResultRowsAsync(true, token).ConfigureAwait(false);
            int error = rows.Count == 0 ? -1 : rows[0].IndexOf("sf__Error");
            return error < 0 ? Array.Empty<string>() : rows.Skip(1).Take(count).Select(r => r[error]).ToArray();
        }

        private async Task<List<List<string>>> GetResultRowsAsync(bool failedRecords, CancellationToken token)
        {
            using var stream = await service.GetRequest(JobUrl + (failedRecords ? "/failedResults/" : "/successfulResults/")).ExecuteGetStream(token).ConfigureAwait(false);
            using var reader = new System.IO.StreamReader(stream, Encoding.UTF8);
            return ParseCsv(await reader.ReadToEndAsync(token).ConfigureAwait(false));
        }

        private static string CsvValue(string value) =>
            value.IndexOfAny(new[] { ',', '"', '\n', '\r' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";

        /// <summary>RFC 4180 records: quoted values may hold commas, line breaks and doubled quotes.</summary>
        private static List<List<string>> ParseCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var value = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { value.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else value.Append(c);
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { row.Add(value.ToString()); value.Clear(); }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    row.Add(value.ToString()); value.Clear();
                    rows.Add(row); row = new List<string>();
                }
                else value.Append(c);
            }
            if (value.Length > 0 || row.Count > 0)
            {
                row.Add(value.ToString());
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>The HTTP client is the driver's; the job holds nothing else to release.</summary>
        public void Dispose()
        {
        }
    }
}
