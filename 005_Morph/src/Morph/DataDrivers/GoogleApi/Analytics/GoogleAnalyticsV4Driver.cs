/*
 * Fetches Google Analytics Data API reports for one property and turns them into typed columns.
 * The constructor chains an HTTP client, a request service (OAuth2, throttle, retry, error
 * handling), a paged runReport query executor and a field reader over the response rows. GetData
 * validates its inputs and stores them as query arguments; a body factory then builds each page's
 * JSON from those arguments. After each page, the paging callback moves the row offset forward by
 * the page size. The reader creates columns from the response headers and fills cells from each
 * row's dimension and metric values. Other members list metadata, test the connection and check
 * metric/dimension compatibility through a realtime report.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common.ProtoDataset;
using Morph.DataDrivers.Common.Uri;
using Morph.DataDrivers.GoogleApi.Analytics.Dto;
using Morph.DataDrivers.Integrators;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.GoogleApi.Analytics
{
    public partial class GoogleAnalyticsV4Driver : GoogleAnalyticsDriverBase
    {
        /// <summary>
        /// Provides the OAuth2 credentials, throttle value, service version and property id used by
        /// the requests below.
        /// </summary>
        private readonly GoogleAnalyticsDataConnector connector;

        public const string AnalyticsV4Uri = "https://analyticsdata.googleapis.com/v1beta";
        public const int DefaultPageSize = 1000;

        /// <summary>
        /// Nullable so that Dispose can clear it; a second Dispose call then does nothing.
        /// </summary>
        private HttpClient? client;
        private FieldReader executor;
        private readonly QueryExecutor paginationPayload;
        private readonly QueryExecutor payload;
        /// <summary>
        /// The one configured request pipeline shared by both query executors and by
        /// GetIncompatibleColumns, so every request gets the same auth, throttle and error
        /// handling.
        /// </summary>
        private readonly IntegratorRequestService service;

        /// <summary>
        /// Builds the whole request pipeline once, so the object is ready for queries as soon as it
        /// exists; a null connector throws before any client is created.
        /// </summary>
        public GoogleAnalyticsV4Driver(GoogleAnalyticsDataConnector connector)
        {
            this.connector = connector ?? throw new ArgumentNullException(nameof(connector));

            // Gzip responses are decompressed by the handler before the JSON is read. The requests name
            // their paths relative to the Data API's address (properties/{id}:runReport, .../metadata).
            client = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip }) { BaseAddress = new Uri(AnalyticsV4Uri + "/") };
            // Requests are authorised from the connector's OAuth2 settings and throttled by its
            // Throttle value. Errors are interpreted by GoogleSharedErrorService.
            service = IntegratorRequestService.ForClient(client)
                .ConfigureAuth(auth => auth.UseOAuth2(connector))
                .WithThrottle(connector.Throttle.Value)
                .UsingFallbackRetryStrategy(2000, DefaultPageSize, 3)
                .WithErrorService(new GoogleSharedErrorService());

            // Another page is requested only while the reported rowCount is greater than the
            // current offset plus the page size and the last response had rows. With rowCount
            // 2500, pages are read at offsets 0, 1000 and 2000. At offset 2000 the check is 2500 >
            // 3000, which fails and stops paging. A missing rowCount makes the comparison false.
            paginationPayload = QueryExecutor.Create(service)
                .WithUrl(context => $"properties/{context.QueryArgs.GetRequired(QueryArg.Id)}" +
                                    $":runReport")
                .WithPaging((context, obj) => obj.Value<int?>("rowCount") > context.QueryArgs
                                                  .GetValueOrDefault(QueryArg.Start, 0) + DefaultPageSize
                                              && obj.SelectTokens("$.rows[*]").Any(),
                    RegisterStandardFields);

            // Same runReport address as paginationPayload, but with no paging step.
            payload = QueryExecutor.Create(service)
                .WithUrl(context => $"properties/{context.QueryArgs.GetRequired(QueryArg.Id)}" +
                                    $":runReport")
                .WithoutPaging();

            // Each entry of the response's "rows" array is mapped twice, once for its dimension
            // values (flag true) and once for its metric values (flag false). The record callback
            // first registers one column per header, so header-named columns exist before any
            // values are added.
            executor = FieldReader.Create(paginationPayload)
                .MapToken("rows", columns => columns
                    .Map(StringResolver.Lookup(-1523393392),
                        (scope, rule, token) => RegisterStandardFields(scope, rule, token, true))
                    .Map(StringResolver.Lookup(-1523393416),
                        (scope, rule, token) => RegisterStandardFields(scope, rule, token, false)))
                .OnRecord(new FieldReader.TokenCallback(RegisterStandardFields));
        }

        /// <summary>
        /// Keys and values are the same, but the lookup ignores case. Its effect is to rewrite a
        /// listed name typed in another case into the spelling stored here.
        /// </summary>
        private static readonly Dictionary<string, string> GA4ParameterMap = new(StringComparer.OrdinalIgnoreCase)
        {
            ["nthDay"] = "nthDay",
            ["nthWeek"] = "nthWeek",
            ["nthMinute"] = "nthMinute",
            ["nthHour"] = "nthHour",
            ["nthMonth"] = "nthMonth",
            ["currencyCode"] = "currencyCode",
            ["dayOfWeek"] = "dayOfWeek",
            ["dayOfWeekName"] = "dayOfWeekName",
            ["daysSinceLastSession"] = "daysSinceLastSession",
            ["engagementRate"] = "engagementRate",
            ["eventName"] = "eventName",
            ["firstUserSourcePlatform"] = "firstUserSourcePlatform",
            ["firstUserSource"] = "firstUserSource",
            ["firstUserCampaignName"] = "firstUserCampaignName",
            ["firstUserMedium"] = "firstUserMedium",
            ["firstUserAudienceId"] = "firstUserAudienceId",
            ["firstUserAudienceName"] = "firstUserAudienceName",
            ["firstUserGclId"] = "firstUserGclId",
            ["firstUserGoogleAdsAccountName"] = "firstUserGoogleAdsAccountName",
            ["firstUserGoogleAdsAdGroupId"] = "firstUserGoogleAdsAdGroupId",
            ["firstUserGoogleAdsAdGroupName"] = "firstUserGoogleAdsAdGroupName",
            ["firstUserGoogleAdsCampaignId"] = "firstUserGoogleAdsCampaignId",
            ["firstUserGoogleAdsCampaignName"] = "firstUserGoogleAdsCampaignName",
            ["firstUserGoogleAdsCampaignType"] = "firstUserGoogleAdsCampaignType",
            ["firstUserGoogleAdsCreativeId"] = "firstUserGoogleAdsCreativeId",
            ["firstUserGoogleAdsQuery"] = "firstUserGoogleAdsQuery",
            ["fullReferrer"] = "fullReferrer",
            ["fullPageUrl"] = "fullPageUrl",
            ["googleAdsCampaignType"] = "googleAdsCampaignType",
            ["googleAdsCreativeId"] = "googleAdsCreativeId",
            ["googleAdsQuery"] = "googleAdsQuery",
            ["isConversionEvent"] = "isConversionEvent",
            ["isNewUser"] = "isNewUser",
            ["item_id"] = "item_id",
            ["itemBrand"] = "itemBrand",
            ["itemCategory"] = "itemCategory",
            ["itemCategory2"] = "itemCategory2",
            ["itemCategory3"] = "itemCategory3",
            ["itemCategory4"] = "itemCategory4",
            ["itemCategory5"] = "itemCategory5",
            ["itemId"] = "itemId",
            ["itemList_id"] = "itemList_id",
            ["itemListName"] = "itemListName",
            ["itemListPosition"] = "itemListPosition",
            ["itemLocationId"] = "itemLocationId",
            ["itemName"] = "itemName",
            ["itemPromotionId"] = "itemPromotionId",
            ["itemPromotionName"] = "itemPromotionName",
            ["itemVariant"] = "itemVariant",
            ["landingPagePlusQueryString"] = "landingPagePlusQueryString",
            ["linkText"] = "linkText",
            ["monthOfYear"] = "monthOfYear",
            ["outbound"] = "outbound",
            ["pageReferrer"] = "pageReferrer",
            ["pageTitle"] = "pageTitle",
            ["promotionId"] = "promotionId",
            ["promotionName"] = "promotionName",
            ["sessionCampaignId"] = "sessionCampaignId",
            ["sessionCampaignName"] = "sessionCampaignName",
            ["sessionaDefaultChannelGroup"] = "sessionaDefaultChannelGroup",
            ["sessionManualSourcePlatform"] = "sessionManualSourcePlatform",
            ["sessionManualMedium"] = "sessionManualMedium",
            ["sessionSourceMedium"] = "sessionSourceMedium",
            ["sessionSourcePlatform"] = "sessionSourcePlatform",
            ["shippingTier"] = "shippingTier",
            ["totalUsers"] = "totalUsers",
            ["userGoogleAdsCampaignName"] = "userGoogleAdsCampaignName",
            ["userGoogleAdsCampaignType"] = "userGoogleAdsCampaignType",
            ["weekOfYear"] = "weekOfYear",
            ["yearOfBirth"] = "yearOfBirth",
        };

        /// <summary>
        /// Example: "TOTALUSERS" becomes "totalUsers". Names not in the map, and null or whitespace
        /// names, come back unchanged.
        /// </summary>
        private static string MapGA4Name(string name)
        {
            if (!string.IsNullOrWhiteSpace(name) && GA4ParameterMap.TryGetValue(name, out var guid))
            {
                return guid;
            }

            return name;
        }

        /// <summary>
        /// Paging callback. It moves the Start query argument forward by one page so that the next
        /// request body's offset points past the rows already read.
        /// </summary>
        private static void RegisterStandardFields(IntegratorContext context, JToken token)
        {
            // Start is stored as a string. A missing value counts as 0, so the first call sets it
            // to "1000" and the next call sets it to "2000".
            context.QueryArgs[QueryArg.Start] =
                (context.QueryArgs.GetValueOrDefault(QueryArg.Start, 0) + DefaultPageSize).ToString();
        }

        /// <summary>
        /// Adds one row's cells to the columns. The dimension flag selects which header list and
        /// which value array (dimensionValues or metricValues) are read, and both are paired by
        /// position.
        /// </summary>
        private Task RegisterStandardFields(ColumnScope scope, JsonMappingBuilder.MappingRule rule, JToken token, bool dimension)
        {
            ApiColumnInfo[]? headerItems = GetHeaders(scope, dimension);
            if (headerItems is null)
            {
                return Task.CompletedTask;
            }

            // Header names are deduplicated in order, so two headers with the same name still map
            // to separate columns.
            string[] names = StringUtil.RenameDuplicateStrings(headerItems.Select(h => h.GetName()), false).ToArray();

            // Each cell value is the "value" property of one entry in the chosen array. The
            // array's position decides which header the value belongs to.
            string[] values = token.SelectTokens(dimension ? "$.dimensionValues[*]" : "$.metricValues[*]")
                .Values<string>("value")
                .ToArray();

            for (int index = 0; index < values.Length; index++)
            {
                // A row can carry more values than there are headers. Those extra values get a
                // null header, so HandleDimension treats them as plain parsed values.
                var header = index < headerItems.Length ? headerItems[index] : null;
                string headerValue;
                if (index >= names.Length)
                {
                    // Placeholder column names include the position, so each surplus value gets
                    // its own column, for example "(Not Set)3".
                    headerValue = dimension ? $"(Not Set){index}" : $"(Missing metric){index}";
                }
                else
                {
                    headerValue = names[index];
                }

                // Looks up the column by name and creates it only if it is missing. This is why
                // the same column receives one cell per row across all pages.
                var column = scope.GetOrAddColumnWithMeta(headerValue, false, StringResolver.Lookup(-1523398089));
                // Blank values are stored as empty cells and never reach the parsing below.
                if (string.IsNullOrWhiteSpace(values[index]))
                {
                    column.AddNothing();
                }
                else
                {
                    // Called for metric values as well as dimension values. For metrics, the
                    // header name is never one of the date keys, so the value is always parsed as
                    // usual.
                    HandleDimension(column, values[index], header);
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Date-hour headers get DateTime cells, and everything else goes to AddParse. Despite its
        /// name, the name parameter holds the cell's text value.
        /// </summary>
        private void HandleDimension(DynamicProtoColumn column, string name, ApiColumnInfo? header)
        {
            // Matches exactly twelve digits, split into year (4), month, day, hour and minute (2
            // each). An eight-digit value does not match and falls back to AddParse.
            const string dateKeyPattern = @"^(\d{4})(\d{2})(\d{2})(\d{2})(\d{2})$";
            var regex = new Regex(dateKeyPattern, RegexOptions.Compiled);

            // Only whether the header name is one of these keys matters for what follows. A null
            // header is checked as an empty name, which is not a key.
            if (!new Dictionary<string, int>()
                {
                    // "dateHourMinute" is set twice through the indexer. The later assignment
                    // overwrites the earlier one, so no duplicate-key exception is thrown.
                    ["dateHourMinute"] = 3,
                    ["dateHour"] = 4,
                    ["dateHourMinute"] = 5,
                    ["date"] = 3
                }.TryGetValue(header?.GetName() ?? string.Empty, out var dateFields))
            {
                column.AddParse(name);
                return;
            }

            // Values under a date header that are not exactly twelve digits are added with
            // AddParse instead.
            var match = regex.Match(name);
            if (!match.Success)
            {
                column.AddParse(name);
                return;
            }

            // Group 0 is the whole match and is skipped, leaving the five digit groups in pattern
            // order.
            var ints = match.Groups.OfType<System.Text.RegularExpressions.Group>()
                .Skip(1)
                .Where(x => !string.IsNullOrWhiteSpace(x.Value))
                .Select(x =>
                {
                    if (int.TryParse(x.Value.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out int i))
                    {
                        return (int?)i;
                    }

                    return null;
                }).ToArray();

            // If any group fails to parse as an integer, the whole value is added with AddParse
            // rather than as a date.
            if (ints.Any(x => x == null))
            {
                column.AddParse(name);
                return;
            }
            
            int[] parsed = ints.Select(x => x ?? 0).ToArray();
            // Pads with zeros up to five parts, so a shorter set of groups would get hour and
            // minute 0.
            if (parsed.Length < 5)
            {
                parsed = parsed.Concat(Enumerable.Repeat(0, 5 - ints.Length)).ToArray();
            }

            // Seconds are always 0, and the result is marked as local time. Groups out of range,
            // such as month 13, make the DateTime constructor throw an
            // ArgumentOutOfRangeException.
            column.AddDateTime(new DateTime(parsed[0], parsed[1], parsed[2], parsed[3], parsed[4], 0,
                DateTimeKind.Local));
        }

        /// <summary>
        /// Reads the response metadata's dimensionHeaders or metricHeaders, keeping each header's
        /// name and type in API order. It returns an empty array, not null, when there is no
        /// metadata.
        /// </summary>
        private static ApiColumnInfo[] GetHeaders(ColumnScope scope, bool dimensions)
        {
            string key = (dimensions ? "$.dimensionHeaders[*]" : "$.metricHeaders[*]");
            return scope.GetMetadata()
                       ?.SelectTokens(key)
                       ?.Select(x =>
                       {
                           var info = new ApiColumnInfo();
                           info.SetName(x.Value<string>("name"));
                           info.SetDataType(x.Value<string>("type"));
                           return info;
                       })?.ToArray()
                   ?? Array.Empty<ApiColumnInfo>();
        }

        /// <summary>
        /// Record callback. It throws if the metadata has an "error" text, and otherwise creates
        /// one column per header before the row mappers add values.
        /// </summary>
        private void RegisterStandardFields(ColumnScope scope, JToken token)
        {
            var error = scope.GetMetadata()?.Value<string>("error");
            if (!string.IsNullOrWhiteSpace(error))
            {
                throw new Exception(error);
            }

            // All dimension names come first, then metric names, and they are deduplicated as one
            // list. A metric and a dimension with the same name therefore end up with different
            // column names here.
            var headerkeys = StringUtil.RenameDuplicateStrings(
                GetHeaders(scope, true)
                    .Concat(GetHeaders(scope, false))
                    .ToArray()
                    .Select(x => x.GetName()), false).ToArray();

            foreach (var name in headerkeys)
            {
                // Columns are created with the flag true here, while the per-row path passes false
                // for columns it adds.
                scope.GetOrAddColumnWithMeta(name, true, StringResolver.Lookup(-1523398089));
            }
        }

        /// <summary>
        /// Gets the fields for the specified <see cref="GoogleAnalyticsDataConnector.PropertyId"/>
        /// of this driver.
        /// </summary>
        /// <param name="id">Property Id</param>
        /// <param name="startDate">The inclusive start date for the query</param>
        /// <param name="endDate">The inclusive end date for the query</param>
        /// <param name="metrics">The metrics to include in the query</param>
        /// <param name="dimensions">The dimensions to include in the query</param>
        /// <param name="token">Provides ability to cancel the request.</param>
        /// <returns>Corresponding fields</returns>
        public async Task<Field[]> GetData(string id, DateTime startDate, DateTime endDate, string[] metrics,
            string[] dimensions, CancellationToken token)
        {
            // Null inputs throw ArgumentNullException. Other invalid values further down throw a
            // plain Exception with a message.
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }

            if (metrics == null)
            {
                throw new ArgumentNullException(nameof(metrics));
            }

            if (dimensions == null)
            {
                throw new ArgumentNullException(nameof(dimensions));
            }

            // An empty metrics array is rejected here, while an empty dimensions array is allowed.
            if (!ArrayHelpers.HasItems(metrics))
            {
                throw new Exception("One or more metrics required to query the report");
            }

            // This check is on the connector's service version, so a V4 driver built over a
            // connector with another version still refuses to query.
            if (connector.ServiceVersion != GoogleAnalyticsServiceVersion.AnalyticsV4)
            {
                throw new Exception("Only users using the Google Analytics V4 API can use this feature.");
            }

            if (string.IsNullOrWhiteSpace(id))
            {
                throw new Exception("Property id is required for this service.");
            }

            // attempt to set query arguments
            var args = new QueryArgs
            {
                [QueryArg.Id] = id,
                [QueryArg.StartDate] = startDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                [QueryArg.EndDate] = endDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                [QueryArg.Metrics] = string.Join(",", metrics.Where(x => !string.IsNullOrWhiteSpace(x))),
            };

            // Dimensions are stored only if any were given, and blank names are dropped when
            // joining.
            if (ArrayHelpers.HasItems(dimensions))
            {
                args[QueryArg.Dimensions] = string.Join(",", dimensions.Where(x => !string.IsNullOrWhiteSpace(x)));
            }

            // The body factory runs for every page request and reads offset from the current query
            // arguments. That is how the Start value advanced by the paging callback reaches the
            // next request.
            var result = await this.executor.GetFieldsWithFactoryAsync(args,
                    new RequestBodyFactory(HttpMethod.Post, context =>
                    {
                        var jObject = new JObject
                        {
                            {
                                "dateRanges",
                                new JArray(new JObject
                                {
                                    { "startDate", context.QueryArgs[QueryArg.StartDate] },
                                    { "endDate", context.QueryArgs[QueryArg.EndDate] }
                                })
                            },
                            {
                                "offset", context.QueryArgs.GetValueOrDefault(QueryArg.Start, "0")
                            },
                            {
                                "limit", DefaultPageSize.ToString()
                            },
                            {
                                "returnPropertyQuota", true
                            }
                        };

                        // Metrics and dimensions are split back out of their comma-joined
                        // arguments and mapped through MapGA4Name into {"name": ...} objects.
                        var m = GetJson(QueryArg.Metrics);
                        if (!m.HasValues)
                        {
                            throw new Exception("metrics are rquired");
                        }

                        jObject["metrics"] = m;
                        // The dimensions array is added to the body only when it has elements.
                        var d = GetJson(QueryArg.Dimensions);
                        if (d.HasValues)
                        {
                            jObject["dimensions"] = d;
                        }

                        return new JsonCommand(jObject);

                        JArray GetJson(QueryArg arg) =>
                            GenerateJArrayFromStrings(context.QueryArgs[arg]
                                ?.Split(','));
                    }),
                    FilterArgs.None, token);

            return result;
        }

        /// <summary>
        /// Turns each name into a {"name": ...} object after case mapping. A null sequence gives an
        /// empty array.
        /// </summary>
        private static JArray GenerateJArrayFromStrings(IEnumerable<string>? strings)
        {
            return new JArray(strings?.Select(str => new JObject { { "name", MapGA4Name(str) } })
                              ?? Enumerable.Empty<JObject>());
        }

        /// <summary>
        /// Holds one header's name and API type, read from the response metadata by GetHeaders.
        /// </summary>
        private sealed class ApiColumnInfo
        {
            private string? name;
            private string? dataType;

            public string? GetName()
            {
                return name;
            }

            public void SetName(string? value)
            {
                name = value;
            }

            public string? GetDataType()
            {
                return dataType;
            }

            public void SetDataType(string? value)
            {
                dataType = value;
            }
        }

        /// <summary>
        /// Gets the available Analytics metrics.
        /// </summary>
        /// <param name="token">Provides ability to cancel the request.</param>
        public Task<IList<Ga4Column>> GetAvailableMetrics(CancellationToken token)
        {
            // Passes false to ReadMetadata to get metrics; GetAvailableDimensions passes true.
            return ReadMetadata(false, token);
        }

        /// <summary>
        /// Gets the available Analytics dimensions.
        /// </summary>
        /// <param name="token">Provides ability to cancel the request.</param>
        public Task<IList<Ga4Column>> GetAvailableDimensions(CancellationToken token)
        {
            return ReadMetadata(true, token);
        }

    /// <summary>
    /// Checks whether the metrics/dimensions passed to the method can be queried together. If the
    /// combination is incompatible, the returned message tells why.
    /// </summary>
    /// <param name="metrics">Metrics to test for compatibility</param>
    /// <param name="dimensions">Dimensions to test for compatibility</param>
    /// <param name="token">Provides ability to cancel the request.</param>
    /// <returns></returns>
    public async Task<(bool Success, string Message)> GetIncompatibleColumns(StringCollection metrics,
        StringCollection dimensions, CancellationToken token)
    {
        // The same name mapping as GetData is used, so the check sees the names a report request
        // would send.
        var json = new JObject()
        {
            ["dimensions"] = GenerateJArrayFromStrings(dimensions),
            ["metrics"] = GenerateJArrayFromStrings(metrics),
            ["dateRange"] = "yesterday"
        };

        // Any metric or dimension name containing "STANDARD", in any case, is rejected before a
        // request is made.
        if (metrics.Any(x => x.IndexOf("STANDARD", StringComparison.OrdinalIgnoreCase) != -1) ||
            dimensions.Any(x => x.IndexOf("STANDARD", StringComparison.OrdinalIgnoreCase) != -1))
        {
            return (false, "Standard report metrics and dimensions can only be specified using a Google Analytics V3 property.");
        }


        try
        {
            // The response content is not used. A request that completes counts as compatible, and
            // only an ApiException is turned into a message.
            var result =
                await service
                    .PostRequest($"properties/{connector.PropertyId}:runRealtimeReport")
                    .WithBody(new JsonCommand(json))
                    .ExecuteGetJToken(token);
        }
        catch (ApiException e)
        {
            // Only ApiException becomes a failure result, and any other exception reaches the
            // caller.
            return (false, e.Message);
        }

        // On success, the message part of the result is null.
        return (true, null);
    }

    /// <summary>
    /// Used to perform a test connect.
    /// </summary>
    /// <param name="token">Provides ability to cancel the request.</param>
    public Task Test(CancellationToken token)
    {
        // The connection test succeeds when reading dimension metadata completes without an
        // exception.
        return ReadMetadata(true, token);
    }

        /// <summary>
        /// Releases all resources used by the current instance of the <see cref="GoogleAnalyticsV4Driver"/> class.
        /// </summary>
        public override void Dispose()
        {
            // Setting the field to null makes repeated Dispose calls safe no-ops.
            client?.Dispose();
            client = null;
        }
    }
}
