/*
 * Reads Google Search Console search analytics into fields and lists the account's sites, over one
 * HttpClient shared by every request. The constructor builds, in order, a request service with
 * OAuth2, throttling, retries and a Google error service, then a query executor for the
 * searchAnalytics URL, then a field reader that maps each rows element to key and metric columns.
 * GetData supplies the query arguments and POST body for each call, and Dispose releases the
 * client.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Common.Uri;
using Morph.DataDrivers.Integrators;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.GoogleApi.GoogleSearchConsole
{
    public class GoogleSearchConsoleCommandDriver : IDisposable
    {
        /// <summary>
        /// Shared with requestService, so after Dispose requests made through it can no longer use
        /// this client.
        /// </summary>
        private HttpClient httpClient;
        private readonly FieldReader requestBodyDataStream;
        private IntegratorRequestService requestService;

        public const string CtrColumnName = "Ctr";
        public const string PositionColumnName = "Position";
        public const string ClicksColumnName = "Clicks";
        public const string ImpressionsColumnName = "Impressions";

        public const string Date = "Date";
        public const string Query = "Query";
        public const string Page = "Page";
        public const string Country = "Country";
        public const string Device = "Device";
        public const string SearchAppearance = "SearchAppearance";

        public GoogleSearchConsoleCommandDriver(GoogleSearchConsoleDataConnector dataConnector)
        {
            httpClient = new HttpClient();
            requestService = IntegratorRequestService
                .ForClient(httpClient)
                .ConfigureAuth(auth => auth.UseOAuth2(dataConnector))
                .WithThrottle(dataConnector.Throttle.Value)
                .UsingFallbackRetryStrategy(2000, 1000, 3)
                .WithErrorService(new GoogleSharedErrorService());
            // Start is advanced by the same 25000 that the body sends as rowLimit, so pages
            // neither overlap nor skip rows.
            QueryExecutor searchAnalyticsExecutor = QueryExecutor.Create(requestService)
                .BindData(BuildSearchAnalyticsUrl)
                .ExtractDatasetUsing(HasRows, AdvanceStartRow);
            // One value of each rows element goes through AddKeyColumns, the four metrics are
            // copied to their named columns, and ValidateRecord then runs on the record.
            requestBodyDataStream = FieldReader.Create(searchAnalyticsExecutor)
                .Map("$.rows[*]", columns =>
                    columns
                    .Transform("*final_value", AddKeyColumns)
                    .CopyValue("$.ctr", CtrColumnName)
                    .CopyValue("$.position", PositionColumnName)
                    .CopyValue("$.clicks", ClicksColumnName)
                    .CopyValue("$.impressions", ImpressionsColumnName))
                .OnRecord(ValidateRecord);
        }

        private static void AdvanceStartRow(IntegratorContext context, JToken document)
        {
            // Start is missing on the first page and read as 0, giving 25000, 50000, 75000 on
            // later pages.
            context.QueryArgs[QueryArg.Start] = (context.QueryArgs.GetValueOrDefault<int>(QueryArg.Start, 0) + 25000).ToString();
        }

        private static bool HasRows(IntegratorContext context, JToken document)
        {
            // False when rows is absent or empty.
            return document.SelectTokens("$.rows[*]").Any();
        }

        public async Task<Field[]> GetData(string siteUrl, DateTime startDate, DateTime endDate, string[] dimensions, CancellationToken token)
        {
            if (string.IsNullOrWhiteSpace(siteUrl))
            {
                throw new Exception("Please provide property URL");
            }

            // Id is placed in the URL path, so EscapeDataString turns a site URL's slashes and
            // colon into %2F and %3A to keep it one segment. Invariant culture keeps the
            // yyyy-MM-dd text the same under any current culture.
            var queryArgs = new QueryArgs
            {
                [QueryArg.Id] = Uri.EscapeDataString(siteUrl),
                [QueryArg.StartDate] = startDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                [QueryArg.EndDate] = endDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            };

            // Blank entries are dropped from both the schema and the dimensions sent.
            var googleSearchAnalyticsDimensions = dimensions.Where(d => !string.IsNullOrWhiteSpace(d)).ToArray();

            // With dimensions Query and Page the columns are Query, Page, Clicks, Impressions,
            // Ctr, Position.
            var schema = Schema.Fixed(
                    "timeseries",
                    [.. googleSearchAnalyticsDimensions, "Clicks", "Impressions", "Ctr", "Position"],
                    false);

            return await requestBodyDataStream.GetFieldsWithSchemaAsync(
                queryArgs,
                new RequestBodyFactory(HttpMethod.Post, context =>
                {
                    // Built from the request context, so startRow reads whatever Start value
                    // AdvanceStartRow has set.
                    var requestObject = new JObject
                    {
                        new JProperty("startDate", context.QueryArgs[QueryArg.StartDate]),
                        new JProperty("endDate", context.QueryArgs[QueryArg.EndDate]),
                        new JProperty("startRow", context.QueryArgs[QueryArg.Start]),
                        new JProperty("rowLimit", "25000"),
                        new JProperty("searchType", "web"),
                    };
                    if (ArrayHelpers.HasItems(dimensions))
                    {
                        var pbgsaDimensions = new JArray(googleSearchAnalyticsDimensions.Cast<object>().ToArray());
                        requestObject.Add(new JProperty("dimensions", pbgsaDimensions));
                    }
                    return new JsonCommand(requestObject);
                }),
                FilterArgs.None,
                schema,
                token);
        }

        public async Task<List<string>> ListSitesAsync(CancellationToken cancellationToken)
        {
            var request = requestService.GetRequest("webmasters/v3/sites");
            var response = await request.ExecuteGetJToken(cancellationToken);
            // A response without siteEntry gives an empty list.
            return response.SelectTokens("$.siteEntry[*].siteUrl").Values<string>().ToList();
        }

        private static Task AddKeyColumns(ColumnScope scope, JsonMappingBuilder.MappingRule rule, JToken keysToken)
        {
            // Key i goes to the schema's required column at index i; with two required names and
            // three keys, the third key goes to a column named SearchAppearance2.
            var keys = keysToken.Values<string>().ToArray();
            for (var i = 0; i < keys.Length; i++)
            {
                string requiredColumn = i >= scope.GetSchema().RequiredColumnNames.Length
                    ? $"SearchAppearance{i}"
                    : scope.GetSchema().RequiredColumnNames[i];
                var keyColumn = scope.GetOrAddColumnWithMeta(requiredColumn, false, "text");
                // Blank keys are recorded with AddNothing rather than skipped, so every key
                // position still writes to its column.
                if (!string.IsNullOrWhiteSpace(keys[i]))
                {
                    keyColumn.Add(keys[i]);
                }
                else
                {
                    keyColumn.AddNothing();
                }
            }
            return Task.CompletedTask;
        }

        private void ValidateRecord(ColumnScope scope, JToken record)
        {
            // An error string in the scope metadata aborts the read with that message.
            string error = scope.GetMetadata()?.Value<string>("error");
            if (!string.IsNullOrWhiteSpace(error))
            {
                throw new Exception(error);
            }

            // Creates any required column still missing, so each record carries all of them even
            // when its keys did not reach one.
            foreach (string columnName in scope.GetSchema().RequiredColumnNames)
            {
                scope.GetOrAddColumnWithMeta(columnName, true, "text");
            }
        }

        private static string BuildSearchAnalyticsUrl(IntegratorContext context)
        {
            // Id was escaped in GetData and is appended unchanged.
            return "webmasters/v3/sites/" + context.QueryArgs.GetRequired(QueryArg.Id, null) + "/searchAnalytics/query";
        }

        public Task Test(CancellationToken token) => ListSitesAsync(token);

        public void Dispose()
        {
            // The null check and reset make repeated Dispose calls harmless.
            httpClient?.Dispose();
            httpClient = null;
        }
    }
}
