/*
 * Runs SOQL queries against a Salesforce instance and turns the paged JSON responses into fields.
 * It also pushes datasets through Bulk API jobs to insert, update, upsert or delete records. The
 * constructor chains three layers: an HTTP request service with OAuth, throttling, retry backoff
 * and error mapping; a query executor that follows nextRecordsUrl pages; and a field reader that
 * hands record tokens to AddChildRecord. When a query builder is used, object describe calls start
 * in the background, are cached per object name, and are awaited while values are added so that
 * date fields get typed as dates. Record writes go through ProcessRecordsAsync, which creates bulk
 * jobs and polls them until every row has been uploaded.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Exceptions;
using Morph.DataDrivers.Common.Converters;
using Morph.DataDrivers.Common.ProtoDataset;
using Morph.DataDrivers.Common.Uri;
using Morph.DataDrivers.Integrators;

namespace Morph.DataDrivers.Salesforce
{
    /// <summary>
    /// Owns a single HttpClient that is shared by the request service, the bulk jobs and token
    /// introspection, so the driver must stay undisposed while any of them is running.
    /// </summary>
    public class SalesforceDriver : IDisposable
    {
        private readonly SalesforceDataConnector connector;
        public const string InstanceUriToken = "instance_url";
        public const int MaxParentCount = 55;
        public const int MaxChildCount = 20;
        public const int MaxParentDepth = 5;

        /// <summary>
        /// Not readonly so that Dispose can null it. The HttpClient is handed to the request
        /// service and to each SalesforceBulkJob instead of creating a new client per call.
        /// </summary>
        private HttpClient httpClient;

        private readonly FieldReader tabularIntegrator;
        private readonly QueryExecutor integrator;
        private readonly IntegratorRequestService httpIntegrator;
        private bool unwrapObjectFields;
        private readonly SalesforceObjectExplorer objectExplorer;
        /// <summary>
        /// Holds one describe task per Salesforce object name. PredictSchema fills it, and
        /// GetDescribedObject reads it while values are added. A task that faulted or was cancelled
        /// is replaced the next time the same name is requested.
        /// </summary>
        private readonly ConcurrentDictionary<string, Task<SalesforceObjectDescriptor>> backgroundTasks = new();

        public SalesforceDriver(SalesforceDataConnector connector)
        {
            this.connector = connector ?? throw new ArgumentNullException(nameof(connector));
            httpClient = new HttpClient();

            // Requests carry OAuth2 credentials from the connector and respect the connector's
            // throttle. Retries wait for the number of milliseconds that GetBackoff returns for
            // each attempt, and failures are mapped by the Salesforce error service.
            httpIntegrator = IntegratorRequestService.ForClient(httpClient)
                                                     .ConfigureAuth(a => a.UseOAuth2(connector).WithAccessTokenResilience(3))
                                                     .WithThrottle(this.connector.Throttle!.Value)
                                                     .UsingCustomRetryStrategy(GetBackoff, 3)
                                                     .WithErrorService(new SalesforceErrorService());
            integrator = QueryExecutor.Create(httpIntegrator)
                                      .UsingTarget(context =>
                                          {
                                              // The first page is built from ServiceUri, a
                                              // resolved path segment and the escaped raw query.
                                              // Later pages use the relative nextRecordsUrl that
                                              // the paging callback stored under QueryArg.Next,
                                              // appended to the instance URI.
                                              if (!context.QueryArgs.Contains(QueryArg.Next))
                                                  return $"{ServiceUri}{StringResolver.Lookup(-1523473650)}{Uri.EscapeDataString(context.QueryArgs[QueryArg.RawQuery])}";
                                              return connector.InstanceURI + context.QueryArgs[QueryArg.Next];
                                          })
                                      .WithPaging((context, response) => response.Value<string>("nextRecordsUrl") != null,
                                                  (context, response) => { context.QueryArgs[QueryArg.Next] = response.Value<string>("nextRecordsUrl"); });

            // Each record found under the resolved path has its matching tokens routed to the
            // three-argument AddChildRecord, which decides how each token becomes one or more
            // columns.
            tabularIntegrator = FieldReader.Create(integrator)
                                           .ForEachRecord(StringResolver.Lookup(-1523344522), registry => registry.OnToken(StringResolver.Lookup(-1523437055), AddChildRecord));
            // The explorer receives this driver, so the describe tasks that it runs in the
            // background reuse this driver's HTTP stack.
            objectExplorer = new SalesforceObjectExplorer(this);
        }

        /// <summary>
        /// When false, an object-valued token whose column is already in the schema is stored as
        /// JSON text, unless the schema has the "complexObjects" property. When true, such objects
        /// are always flattened into dotted columns.
        /// </summary>
        public bool UnwrapObjectFields { get => unwrapObjectFields; set => unwrapObjectFields = value; }
        /// <summary>
        /// Base URL for the query, limits and describe requests. It is recomputed from the
        /// connector on every access.
        /// </summary>
        public string ServiceUri => connector.InstanceURI + StringResolver.Lookup(-1523474347);

        /// <summary>
        /// The column name comes from the token's parent property, or from its JSON path if there
        /// is none. Tokens with no name, tokens outside the filter arguments and tokens named
        /// "records" are dropped. Related record lists are flattened object by object, single
        /// objects are stored as JSON text or flattened, and scalars are added with the table's
        /// descriptor.
        /// </summary>
        private async Task AddChildRecord(ColumnScope proto, JsonMappingBuilder.MappingRule rule, JToken jtoken)
        {
            string columnName = (jtoken?.Parent as JProperty)?.Name;
            proto.SetPaddingMode(ColumnScope.PaddingMode.AlignToLongest);

            if (string.IsNullOrWhiteSpace(columnName))
                columnName = jtoken?.Path;

            //ignore 'records' object inside (nested in included 'child' objects)
            if (string.IsNullOrWhiteSpace(columnName) ||
                !proto.GetFilterArgs().Contains(columnName) ||
                string.Equals(columnName, "records", StringComparison.OrdinalIgnoreCase))
                return;

            // A match here means the token holds a related record list. Each object in it is
            // flattened under the same column prefix, any non-object matches are ignored, and the
            // column is then flagged.
            var objects = jtoken.SelectTokens(StringResolver.Lookup(-1523344522)).ToArray();
            if (ArrayHelpers.HasItems(objects))
            {
                foreach (var obj in objects.OfType<JObject>())
                    await AddChildRecord(proto, columnName, obj);
                proto.SetColumnFlag(columnName, true);
                return;
            }

            if (jtoken is JObject jobject)
            {
                // Example: with unwrapping off, an "Account" column that is in the schema, and no
                // complexObjects property, the whole object becomes one cell of JSON text.
                // Otherwise its properties become columns such as "Account.Name".
                if (!unwrapObjectFields && proto.GetSchema().ContainsColumn(columnName) && !proto.GetSchema().HasCustomProperty("complexObjects"))
                    proto.GetOrAddColumn(columnName, false).Add(jobject.ToString());
                else
                    await AddChildRecord(proto, columnName, jobject);
                return;
            }

            var protoColumn = proto.GetOrAddColumn(columnName, false);
            // Awaiting this lets a describe that is still running in the background finish first.
            // If no describe was started for the table, the descriptor is null and the value goes
            // through generic JSON conversion.
            var objectDescriptor = await GetDescribedObject(proto.GetSchema().TableName);
            AddJValue(jtoken, objectDescriptor, columnName, protoColumn);
        }

        /// <summary>
        /// Only the last dot segment is matched against the descriptor's known field types. For
        /// example, "Owner.CreatedDate" is looked up as "CreatedDate". A string or date token for
        /// an SfDate field is stored as a DateTime with a Date hint, and every other token is
        /// converted generically.
        /// </summary>
        private static void AddJValue(
            JToken jtoken,
            SalesforceObjectDescriptor? objectDescriptor,
            string columnName,
            DynamicProtoColumn protoColumn)
        {
            string simpleFieldName = (columnName ?? string.Empty).Split('.').Last();
            if (objectDescriptor != null && (jtoken.Type == JTokenType.String || jtoken.Type == JTokenType.Date))
            {
                if (objectDescriptor.KnownFieldTypes.TryGetValue(simpleFieldName, out var knownType) && knownType == SalesforceObjectDescriptor.FieldType.SfDate)
                {
                    //add as DateTime to make sure the column is typed as date
                    var dt = jtoken.Value<DateTime>();
                    protoColumn.AddDateTime(dt);
                    protoColumn.SetTypeHint(DynamicProtoColumn.MappingTypeHint.Date);
                    return;
                }
            }

            // This is the generic path. The value converter adds the cell, and a type hint is then
            // derived from the same JValue.
            var val = jtoken.Value<JValue>();
            JsonValueConverter.AddJValue(protoColumn, val, false);
            JsonMappingBuilder.ApplyTypeHint(val, protoColumn);
        }

        /// <summary>
        /// Flattens an object's properties into columns named with dotted paths, recursing into
        /// nested objects and flagging each prefix column. Properties named "records" are skipped
        /// at every level.
        /// </summary>
        private async Task AddChildRecord(ColumnScope proto, string columnName, JObject obj)
        {
            proto.SetColumnFlag(columnName, true);
            foreach (var p in obj.Properties())
            {
                //skip 'records' object inside (nested in included 'child' objects)
                if (string.Equals(p.Name, "records", StringComparison.OrdinalIgnoreCase))
                    continue;

                if (p.Value is JObject pObj)
                    await AddChildRecord(proto, $"{columnName}.{p.Name}", pObj);
                else
                {
                    // A property that is neither an object nor a value, such as an array, is
                    // skipped, and the remaining properties of this object are still processed.
                    if (!(p.Value is JValue val))
                        continue;

                    string columnName2 = $"{columnName}.{p.Name}";
                    var proto2 = proto.GetOrAddColumn(columnName2, false);

                    SalesforceObjectDescriptor? descriptor = null;
                    // PredictSchema stores these keys in lower case, so the lookup is lower-cased
                    // as well. For example, "Owner.Name" is looked up as "owner.name" and may
                    // resolve to the name of the related object whose describe task was started
                    // earlier.
                    if (proto.GetSchema().CustomProperties.TryGetValue(columnName2.ToLowerInvariant(), out string sfObjectName))
                        descriptor = await GetDescribedObject(sfObjectName);
                    AddJValue(val, descriptor, columnName2, proto2);
                }
            }
        }

        /// <summary>
        /// No describe tasks are started on this path, so date typing by descriptor only applies to
        /// a table name that already has a cached describe task.
        /// </summary>
        public async Task<Morph.FSContracts.Field[]> ExecuteQuery(string query, bool parseComplexObjects,
            CancellationToken token)
        {
            var args = QueryArgs.RawQuery(query);
            var schema = Schema.Dynamic;
            // Setting "complexObjects" sends object-valued tokens to the flattening branch in
            // AddChildRecord instead of storing them as JSON text.
            if (parseComplexObjects)
                schema.CustomProperties["complexObjects"] = StringResolver.Lookup(-1523344565);

            return await tabularIntegrator.GetFieldsBySchemaAsync(args, FilterArgs.None, schema, token).ConfigureAwait(false);
        }

        public async Task<Morph.FSContracts.Field[]> ExecuteQuery(SalesforceQueryBuilder queryBuilder, CancellationToken token)
        {
            var args = QueryArgs.RawQuery(queryBuilder.Build());
            // The schema is predicted before the request is sent, so the object describes it
            // starts can run alongside the query.
            var schema = PredictSchema(queryBuilder, token);
            return await tabularIntegrator.GetFieldsBySchemaAsync(args, FilterArgs.None, schema, token).ConfigureAwait(false);
        }

        public Task<CommandResult> InsertRecords(string objectName, Morph.FSContracts.Dataset dataset, ExportDbColumnMappingMode columnMappingMode, NamePairCollection columnMappings, SalesforceResultHandlingOption resultHandlingOption, PolymorphicFieldMapping[] polymorphicFieldMappings, CancellationToken token = default(CancellationToken))
        {
            // Inserts send every dataset field, and no id field is passed.
            return ProcessRecordsAsync(objectName, OperationType.Insert, dataset.Fields, dataset, columnMappingMode, columnMappings, resultHandlingOption, polymorphicFieldMappings, token: token);
        }

        /// <summary>
        /// The id field must exist in the dataset before any job is created.
        /// SalesforceUpdateMode.Update maps to a plain update, and any other mode maps to an
        /// upsert.
        /// </summary>
        public Task<CommandResult> UpdateRecords(string objectName, Morph.FSContracts.Dataset dataset, ExportDbColumnMappingMode columnMappingMode, NamePairCollection columnMappings, SalesforceResultHandlingOption resultHandlingOption, PolymorphicFieldMapping[] polymorphicFieldMappings, string idFieldName, SalesforceUpdateMode updateMode, CancellationToken token = default(CancellationToken))
        {
            if (idFieldName == null)
            {
                throw new ArgumentNullException(nameof(idFieldName), StringResolver.Lookup(-1523473683));
            }

            if (dataset.FindField(idFieldName) == null)
            {
                throw new Exception(StringResolver.Lookup(-1523473720) + idFieldName + StringResolver.Lookup(-1523473755));
            }

            var operationType = updateMode == SalesforceUpdateMode.Update ? OperationType.Update : OperationType.Upsert;
            return ProcessRecordsAsync(objectName, operationType, dataset.Fields, dataset, columnMappingMode,
                columnMappings,
                resultHandlingOption, polymorphicFieldMappings, idFieldName: idFieldName, token: token);
        }

        /// <summary>
        /// Only the id field is uploaded. ReturnRows maps to returning the results dataset, and
        /// both Fail and Warn map to Fail. For Warn, the granular exception raised on record
        /// failures is then turned into a warning-only result.
        /// </summary>
        public async Task<CommandResult> DeleteRecords(string objectName, Morph.FSContracts.Dataset dataset, string idFieldName, SalesforceDeleteErrorHandlingOption failureMode, CancellationToken token = default(CancellationToken))
        {
            if (idFieldName == null)
            {
                throw new ArgumentNullException(nameof(idFieldName), StringResolver.Lookup(-1523473683));
            }

            var idField = dataset.FindField(idFieldName) ?? throw new Exception(StringResolver.Lookup(-1523473720) + idFieldName + StringResolver.Lookup(-1523473755));
            try
            {
                return await ProcessRecordsAsync(objectName, OperationType.Delete, new List<Morph.FSContracts.Field> { idField.Value }, dataset, ExportDbColumnMappingMode.Automatic, null, failureMode == SalesforceDeleteErrorHandlingOption.ReturnRows ? SalesforceResultHandlingOption.ReturnRows : SalesforceResultHandlingOption.Fail, null, idFieldName: idFieldName, token: token);
            }
            catch (SalesforceException e) when (e.IsGranular)
            {
                // Non-granular errors, such as job-level Bulk API errors, are not caught here, so
                // they always propagate.
                if (failureMode != SalesforceDeleteErrorHandlingOption.Warn)
                    throw;
                return CommandResult.EmptyWithWarnings(e.Message);
            }
        }

        /// <summary>
        /// The row count is taken from the first field's Length, and zero rows return only headers.
        /// Each loop iteration creates a bulk job and uploads rows starting at the processed
        /// offset. UploadData returns the new running total, so a job can take fewer than the
        /// remaining rows and the next iteration starts a new job for the rest.
        /// </summary>
        private async Task<CommandResult> ProcessRecordsAsync(string objectName, OperationType operationType,
            IList<Morph.FSContracts.Field> fields, Morph.FSContracts.Dataset dataset,
            ExportDbColumnMappingMode columnMappingMode, NamePairCollection columnMappings,
            SalesforceResultHandlingOption resultHandlingOption, PolymorphicFieldMapping[] polymorphicFieldMappings,
            string idFieldName = null, CancellationToken token = default(CancellationToken))
        {
            // Each pair is an elapsed-milliseconds threshold and a delay in milliseconds. The last
            // pair whose threshold has passed wins. For example, at 30 s elapsed the (25000, 7000)
            // pair applies and the loop waits 7 s before the next poll, and after 60 s every poll
            // waits 60 s.
            var jobPollSleepIntervals = new[] { (15000, 5000), (25000, 7000), (60000, 60000) };

            var id = fields.FirstOrDefault();
            int total = id?.Length ?? 0;

            if (total == 0)
            {
                return CommandResult.OnlyHeaders(dataset);
            }

            var processed = 0;

            do
            {
                // Each job controller is disposed at the end of its iteration, including when an
                // exception is thrown or a result is returned from inside.
                using (var jobController = new SalesforceBulkJob(connector, this, httpClient))
                {
                    //create the job
                    await jobController.Create(operationType, objectName, operationType == OperationType.Upsert ? "Id" : null, token);

                    var processedBefore = processed;

                    //upload the remaining data
                    processed = await jobController.UploadData(fields, idFieldName, processedBefore, columnMappingMode, columnMappings,
                        polymorphicFieldMappings, token);

                    // A run that uploads nothing would otherwise repeat forever with the same
                    // offset, so it fails instead.
                    var processedThisRun = processed - processedBefore;

                    //uploaded zero rows this time
                    if (processedThisRun == 0)
                        throw new SystemFailureException("Unexpected error while loading data into Salesforce - not a single batch was uploaded");

                    //mark the job as pending
                    await jobController.SetJobState(JobState.UploadComplete, token);

                    JobInfoResult result = null;
                    var counter = Stopwatch.StartNew();
                    //query job status in a loop
                    while (true)
                    {
                        var current = jobPollSleepIntervals.LastOrDefault(x => x.Item1 <= counter.ElapsedMilliseconds);

                        if (current.Item2 > 0)
                            await Task.Delay(current.Item2, token);

                        result = await jobController.GetJobInfo(token);

                        // Any state other than InProgress or UploadComplete ends polling. The
                        // checks below decide whether the job succeeded.
                        if (result.State != JobState.InProgress && result.State != JobState.UploadComplete)
                            break;
                    }

                    // With ReturnSuccessfulRows, record failures do not throw. Only a job-level
                    // error message throws, and the failed-record count is reported as a warning
                    // on the returned dataset.
                    if (resultHandlingOption == SalesforceResultHandlingOption.ReturnSuccessfulRows)
                    {
                        if (!string.IsNullOrWhiteSpace(result.ErrorMessage))
                            throw new SalesforceException("Bulk API has failed to process the job: " + result.ErrorMessage?.Trim(), false);

                        var cResult = new CommandResult(await jobController.GetResultsAsDataset(null, false, token), null);

                        if (result.FailedRecordCount != 0)
                            cResult.AddWarning($"{StringResolver.Lookup(-1523474188)}{result.FailedRecordCount}.");
                        return cResult;
                    }

                    // A job counts as failed if Salesforce processed a different number of rows
                    // than this run uploaded, if any record failed, or if the job did not reach
                    // JobComplete. For example, with 200 uploaded, 200 processed and 3 failed,
                    // this branch is taken.
                    if (processedThisRun != result.ProcessedRecordCount
                        || result.FailedRecordCount != 0
                        || result.State != JobState.JobComplete)
                    {
                        if (!string.IsNullOrWhiteSpace(result.ErrorMessage))
                            throw new SalesforceException("Bulk API has failed to process the job: " + result.ErrorMessage?.Trim(), false);

                        if (resultHandlingOption == SalesforceResultHandlingOption.ReturnRows)
                        {
                            var report = await jobController.GetResultsAsDataset(null, true, token);
                            return new CommandResult(report, null);
                        }

                        // Only the first failed record's errors are fetched. The exception is
                        // marked granular, which is what lets DeleteRecords convert it into a
                        // warning.
                        var errors = await jobController.GetFailedRecordErrors(1, token);
                        string errMessage = string.Join("; ", errors);
                        if (string.IsNullOrWhiteSpace(errMessage))
                            errMessage = "Salesforce has failed to provide an error message for Job Id " + jobController.JobId;
                        throw new SalesforceException("Bulk API job failed: " + errMessage, true);
                    }

                    // Once every row is processed without failures, ReturnRows yields headers
                    // only, because there are no failed rows to report. The other options return
                    // the input dataset.
                    if (processed >= total)
                        return resultHandlingOption == SalesforceResultHandlingOption.ReturnRows ? CommandResult.OnlyHeaders(dataset) : new CommandResult(dataset, null);
                }
            } while (true);
        }

        /// <summary>
        /// Without a usable header, the wait is 2000 ms plus 2^(attempt−1) seconds: attempt 1 gives
        /// 3000 ms, attempt 2 gives 4000 ms and attempt 3 gives 6000 ms. When present, the first
        /// Sforce-Limit-Info value is read as seconds, so "1.5" gives 1500 ms. Zero, negative or
        /// unparseable values fall back to the formula.
        /// </summary>
        private int GetBackoff(int attempt, ApiException exception)
        {
            IEnumerable<string> xRateLimitDelay = null;
            int fallbackMs = (int)(2000.0 + Math.Pow(2, attempt - 1) * 1000);
            if (exception.ResponseHeaders?.TryGetValues("Sforce-Limit-Info", out xRateLimitDelay) != true)
            {
                return fallbackMs;
            }

            if (!decimal.TryParse(xRateLimitDelay?.FirstOrDefault(), NumberStyles.Any, CultureInfo.InvariantCulture, out var providedDelay) || providedDelay <= 0)
            {
                return fallbackMs;
            }

            return (int)(providedDelay * 1000);
        }

        /// <summary>
        /// Null or blank text is returned as is. Otherwise a fixed series of replacements is
        /// applied in order. For count queries, sum arguments are then prefixed, so "sum(Amount)"
        /// becomes "sum(RecordSet.Amount)". Only the exact spellings "sum(" and "SUM(" are matched.
        /// </summary>
        internal static string NormalizeQueryText(string fieldName, bool isCountQuery)
        {
            if (string.IsNullOrWhiteSpace(fieldName))
                return fieldName;
            fieldName = fieldName.Replace(StringResolver.Lookup(-1523361568), StringResolver.Lookup(-1523385268))
                .Replace(StringResolver.Lookup(-1523324490), StringResolver.Lookup(-1523344639))
                .Replace(StringResolver.Lookup(-1523474385), StringResolver.Lookup(-1523474393))
                .Replace(StringResolver.Lookup(-1523474404), StringResolver.Lookup(-1523474412))
                .Replace(StringResolver.Lookup(-1523474419), StringResolver.Lookup(-1523474427))
                .Replace(StringResolver.Lookup(-1523336470), StringResolver.Lookup(-1523458054))
                .Replace(StringResolver.Lookup(-1523336489), StringResolver.Lookup(-1523385275));
            if (isCountQuery)
            {
                fieldName = fieldName.Replace("sum(", "sum(RecordSet.")
                    .Replace("SUM(", "SUM(RecordSet.");
            }

            return fieldName;
        }

        public void Dispose()
        {
            // Nulling the field makes a second Dispose call a no-op.
            httpClient?.Dispose();
            httpClient = null;
        }

        /// <summary>
        /// Requires a refresh token in the connector's session token state. That token is posted as
        /// a form with the client id and secret to the introspection URL. A non-success status
        /// throws from EnsureSuccessStatusCode, and IsActive is null when the response has no
        /// "active" value.
        /// </summary>
        public async Task<TokenIntrospectionResult> IntrospectOAuthToken(CancellationToken token)
        {
            var sessionToken = await connector.GetSessionToken(true, token);
            if (string.IsNullOrWhiteSpace(sessionToken?.RefreshToken))
                throw new Exception("No refresh token is available in the current OAuth session token state.");

            using var request = new HttpRequestMessage(HttpMethod.Post, connector.IntrospectUrl);

            request.Content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("token", sessionToken.RefreshToken),
                new KeyValuePair<string, string>("token_type_hint", "refresh_token"),
                new KeyValuePair<string, string>("client_id", connector.ClientId),
                new KeyValuePair<string, string>("client_secret", connector.ClientSecret)
            });

            using var response = await httpClient.SendAsync(request, token);
            response.EnsureSuccessStatusCode();
            var content = JToken.Parse(await response.Content.ReadAsStringAsync());

            return new TokenIntrospectionResult(content.Value<string>("username"), content.Value<bool?>("active"));
        }

        /// <summary>
        /// Uses its own short-lived HttpClient, so it can be called without a driver instance. The
        /// response status is not checked.
        /// </summary>
        public static async Task RevokeToken(string accessOrRefreshToken, SalesforceDataConnector connector, CancellationToken cancellationToken)
        {
            using var httpClient = new HttpClient();
            using var request = new HttpRequestMessage(HttpMethod.Post, connector.RevokeUrl);

            request.Content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("token", accessOrRefreshToken)
            });

            using var response = await httpClient.SendAsync(request, cancellationToken);
        }

        /// <summary>
        /// Reads daily API request and Bulk API batch quotas from the limits resource. A section
        /// missing from the response leaves its two values null.
        /// </summary>
        public async Task<SalesforceQuotaDescriptor> QueryLimits(CancellationToken token)
        {
            const string relativeUrl = $"limits";

            var result = await httpIntegrator.GetRequest($"{ServiceUri}{relativeUrl}").ExecuteGetJToken(token);
            return new SalesforceQuotaDescriptor
            {
                DailyApiRequestsRemaining = result.SelectToken("DailyApiRequests")?.Value<int?>("Remaining"),
                DailyApiRequestsMax = result.SelectToken("DailyApiRequests")?.Value<int?>("Max"),
                DailyBulkApiBatchesRemaining = result.SelectToken("DailyBulkApiBatches")?.Value<int?>("Remaining"),
                DailyBulkApiBatchesMax = result.SelectToken("DailyBulkApiBatches")?.Value<int?>("Max")
            };
        }

        /// <summary>
        /// Builds a fixed schema from the predicted column names. Each relationship column is
        /// mapped, in lower case, to its target object in the custom properties. Describes are then
        /// started for the source object and every target without being awaited, and the HashSet
        /// makes each name start only once per call.
        /// </summary>
        private Schema PredictSchema(SalesforceQueryBuilder query, CancellationToken token)
        {
            var schema = Schema.Fixed(query.SourceObjectName, query.PredictResultingColumnNames().ToArray(), false);
            var backgroundTaskObjects = new HashSet<string> { query.SourceObjectName };
            foreach (var (sourceColumnName, targetObjectName) in query.GetResultingColumnMetadata())
            {
                backgroundTaskObjects.Add(targetObjectName);

                schema.CustomProperties[sourceColumnName.ToLowerInvariant()] = targetObjectName;
            }

            foreach (var objName in backgroundTaskObjects)
                DescribeObjectAsync(objName, token);

            return schema;
        }

        /// <summary>
        /// The If-Modified-Since header is only sent when notBefore has a value, and the time is
        /// converted to UTC first.
        /// </summary>
        public async Task<JToken> DescribeObjectMetadata(string salesforceObjectName, DateTime? notBefore,
            CancellationToken token)
        {
            var getHeaders = new List<Tuple<string, IEnumerable<string>>>();
            // The R format already ends in "GMT", so no suffix is added.
            if (notBefore is DateTime dt)
                getHeaders.Add(Tuple.Create<string, IEnumerable<string>>("If-Modified-Since", new string[1]
                {
                    dt.ToUniversalTime().ToString("R", CultureInfo.InvariantCulture)
                }));
            return await httpIntegrator.GetRequest(ServiceUri + "sobjects/" + salesforceObjectName + "/describe")
                .WithRequestHeaders(getHeaders).ExecuteGetJToken(token);
        }

        /// <summary>
        /// An existing task that is pending or completed is kept, so each object is described once
        /// per driver unless an earlier attempt faulted or was cancelled. A blank name starts
        /// nothing.
        /// </summary>
        private void DescribeObjectAsync(string key, CancellationToken token)
        {
            if (string.IsNullOrWhiteSpace(key)) return;
            backgroundTasks.AddOrUpdate(key,
                                        _ => Task.Run(() => objectExplorer.DescribeObject(key, false, token), token),
                                        (_, existing) => existing.IsFaulted || existing.IsCanceled
                                                             ? Task.Run(() => objectExplorer.DescribeObject(key, false, token), token)
                                                             : existing);
        }

        /// <summary>
        /// Returns the cached task itself, so callers wait for a describe that is still in flight.
        /// If that task faulted, awaiting it rethrows in AddChildRecord. Unknown or blank names
        /// yield a completed task with a null descriptor.
        /// </summary>
        private Task<SalesforceObjectDescriptor> GetDescribedObject(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                return Task.FromResult<SalesforceObjectDescriptor>(null);

            return backgroundTasks.TryGetValue(key, out var cached) ? cached : Task.FromResult<SalesforceObjectDescriptor>(null);
        }

        /// <summary>
        /// Links a dataset field to a parent object through a relationship. The constructor's
        /// parentObjectName becomes ObjectName. For example, ("Task", "What", "Name") renders as
        /// "Task.What.Name".
        /// </summary>
        public readonly struct PolymorphicFieldMapping
        {
            private readonly string relationshipName;
            private readonly string objectName;
            private readonly string datasetFieldName;
            private readonly string parentFieldName;

            public PolymorphicFieldMapping(string datasetFieldName, string relationshipName, string parentObjectName, string parentFieldName)
            {
                this.relationshipName = relationshipName;
                this.objectName = parentObjectName;
                this.datasetFieldName = datasetFieldName;
                this.parentFieldName = parentFieldName;
            }

            public string RelationshipName => relationshipName;

            public string ObjectName => objectName;

            public string DatasetFieldName => datasetFieldName;

            public string ParentFieldName => parentFieldName;

            public string ToSoqlColumnName() => $"{ObjectName}.{RelationshipName}.{ParentFieldName}";
        }

        /// <summary>
        /// Carries the introspection response's username and active flag. Both stay null when the
        /// response omits them.
        /// </summary>
        public readonly struct TokenIntrospectionResult
        {
            private readonly string username;
            private readonly bool? isActive;

            public TokenIntrospectionResult(string username, bool? isActive)
            {
                this.username = username;
                this.isActive = isActive;
            }

            public string Username => username;

            public bool? IsActive => isActive;
        }
    }
}
