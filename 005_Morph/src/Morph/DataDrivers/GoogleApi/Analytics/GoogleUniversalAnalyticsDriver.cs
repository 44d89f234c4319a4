/*
 * Fetches Google Analytics v3 report data and turns it into typed fields, and also looks up
 * accounts, segments and columns through separate helper drivers. The constructor builds one
 * authenticated, throttled, retrying request service over a single gzip-enabled HttpClient and
 * shares it among three paginating query executors; the data executor feeds the field reader.
 * GetData checks its inputs and packs them into QueryArgs, and GetDataEndpoint turns those into
 * the request URL. When a response page carries a nextLink, that link is stored as the Next
 * argument, and each endpoint method returns it unchanged for the following request. Per row,
 * AddColumns registers header-named columns and ReadValue parses each cell, turning "datetime:"
 * values into UTC DateTime values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common.ProtoDataset;
using Morph.DataDrivers.Common.Uri;
using Morph.DataDrivers.Integrators;
using Newtonsoft.Json.Linq;
using Field = Morph.FSContracts.Field;

#nullable enable
namespace Morph.DataDrivers.GoogleApi.Analytics;

public class GoogleUniversalAnalyticsDriver : GoogleAnalyticsDriverBase
{
    /// <summary>
    /// The connector.
    /// </summary>
    private readonly GoogleAnalyticsDataConnector _connector;

    public const string MetadataURI = "https://www.googleapis.com/analytics/v3/metadata/ga";

    public const string AnalyticsCoreURI = "https://www.googleapis.com/analytics/v3/data/ga";

    public const string ManagementURI = "https://www.googleapis.com/analytics/v3/management";

    public const string GaCubesURI = "https://ga-dev-tools.appspot.com/ga_cubes.json";

    public const int DefaultPageSize = 1000;

    /// <summary>
    /// The shared <see cref="T:System.Net.Http.HttpClient" />.
    /// </summary>
    private HttpClient? _httpClient;

    /// <summary>
    /// The field reader.
    /// </summary>
    private FieldReader _fieldReader;

    /// <summary>
    /// A storage-centric integrator request that fetches report data.
    /// </summary>
    private readonly QueryExecutor _dataRequest;

    /// <summary>
    /// A storage-centric integrator request against the management API.
    /// </summary>
    private readonly QueryExecutor _managementRequest;

    /// <summary>
    /// A storage-centric integrator request that fetches available goals.
    /// </summary>
    private readonly QueryExecutor _goalsRequest;

    /// <summary>
    /// Matches the "datetime:" prefix, then eight digits split into year, month and day (groups 1
    /// to 3), an optional dot, and up to three optional two-digit groups for hour, minute and
    /// second (groups 4 to 6). The pattern has no end anchor, so any trailing text is ignored.
    /// </summary>
    private readonly Regex _dateTimeRegex = new Regex("^datetime:(\\d{4})(\\d{2})(\\d{2})\\.?(\\d{2})?(\\d{2})?(\\d{2})?");

    public GoogleUniversalAnalyticsDriver(GoogleAnalyticsDataConnector connector)
    {
        _connector = connector ?? throw new ArgumentNullException("connector");
        _httpClient = new HttpClient(new HttpClientHandler
        {
            AutomaticDecompression = System.Net.DecompressionMethods.GZip
        });
        // The request service is built once and shared by all three executors, so every request
        // uses the same OAuth2 setup from the connector, its throttle value, the fallback retry
        // strategy and the Google error service.
        IntegratorRequestService integratorRequestService = IntegratorRequestService.ForClient(_httpClient).ConfigureAuth(delegate (IAuthBuilder a)
        {
            a.UseOAuth2(connector);
        }).WithThrottle(connector.Throttle.Value)
            .UsingFallbackRetryStrategy(2000, 1000, 3)
            .WithErrorService(new GoogleSharedErrorService());
        // Each executor repeats while the response JSON has a non-null "nextLink"; the link is
        // copied into the Next query argument, and the endpoint method then returns it as-is
        // instead of rebuilding the URL.
        _managementRequest = QueryExecutor.Create(integratorRequestService).SetEndpoint(GetManagementEndpoint).When((IntegratorContext a, JToken c) => c.Value<string>("nextLink") != null, delegate (IntegratorContext a, JToken c)
        {
            a.QueryArgs[Morph.DataDrivers.Common.Uri.QueryArg.Next] = c.Value<string>("nextLink");
        }
        );
        _goalsRequest = QueryExecutor.Create(integratorRequestService).SetEndpoint(GetGoalsEndpoint).When((IntegratorContext a, JToken c) => c.Value<string>("nextLink") != null, delegate (IntegratorContext a, JToken c)
        {
            a.QueryArgs[Morph.DataDrivers.Common.Uri.QueryArg.Next] = c.Value<string>("nextLink");
        }
        );
        _dataRequest = QueryExecutor.Create(integratorRequestService).SetEndpoint(GetDataEndpoint).When((IntegratorContext a, JToken c) => c.Value<string>("nextLink") != null, delegate (IntegratorContext a, JToken c)
        {
            a.QueryArgs[Morph.DataDrivers.Common.Uri.QueryArg.Next] = c.Value<string>("nextLink");
        }
        );
        // The reader walks the "rows" array, sends every element to ReadValue through the "[*]"
        // handler, and calls AddColumns once per record.
        _fieldReader = FieldReader.Create(_dataRequest).Iterate("rows", delegate (ColumnRegistry registry)
        {
            registry.AddHandler("[*]", ReadValue);
        }).OnRecord(AddColumns);
    }

    private void AddColumns(ColumnScope scope, JToken token)
    {
        // Header names are collected with a recursive "..columnHeaders[*].name" search over the
        // scope metadata; if there is no metadata, nothing is registered.
        string[]? names = scope.GetMetadata()?.SelectTokens("..columnHeaders[*].name")?.Select((JToken a) => ((string?)a)!).ToArray();
        if (names == null)
        {
            return;
        }
        // Duplicate header names are renamed first so that repeated headers map to separate
        // columns rather than all writing into one column.
        foreach (string name in StringUtil.RenameDuplicateStrings(names, false))
        {
            scope.GetOrAddColumnWithMeta(name, false, "");
        }
    }

    private Task ReadValue(ColumnScope scope, JsonMappingBuilder.MappingRule rule, JToken token)
    {
        // Reads the same header list as AddColumns and renames it the same way, so the names
        // chosen here match the columns already registered for the record.
        string[]? names = scope.GetMetadata()?.SelectTokens("..columnHeaders[*].name")?.Select((JToken a) => ((string?)a)!).ToArray();
        if (names == null)
        {
            return Task.CompletedTask;
        }
        // The value from GetRowLimit is used as the index into the renamed header array. The
        // method returns without adding a value when that value is missing or greater than the
        // header count.
        int? num = scope.GetRowLimit();
        if (!num.HasValue)
        {
            return Task.CompletedTask;
        }
        num = scope.GetRowLimit();
        if (num > names.Length)
        {
            return Task.CompletedTask;
        }
        string[] array2 = StringUtil.RenameDuplicateStrings(names, false).ToArray();
        num = scope.GetRowLimit();
        string text = array2[num.Value];
        DynamicProtoColumn protoColumn = scope.GetOrAddColumnWithMeta(text, false, "");
        // The cell's "value" property is read as a string; null, empty or whitespace-only values
        // are stored as an empty entry rather than being parsed.
        string? text2 = token.Value<string>("value");
        if (string.IsNullOrWhiteSpace(text2))
        {
            protoColumn.AddNothing();
            return Task.CompletedTask;
        }
        Match match = _dateTimeRegex.Match(text2);
        if (match.Success)
        {
            try
            {
                // Only the groups that matched are parsed. Because the time groups are optional
                // and come in order, a match with only hour and minute gives five numbers, and the
                // missing second is then filled with zero.
                int[] array3 = Enumerable.Range(1, 6).Where((int i) => match.Groups[i].Success)
                    .Select((int i) => int.Parse(match.Groups[i].Value, CultureInfo.InvariantCulture))
                    .ToArray();
                if (array3.Length < 6)
                {
                    array3 = array3.Concat(Enumerable.Repeat(0, 6 - array3.Length)).ToArray();
                }

                // Out-of-range parts, such as a month of 13, make the DateTime constructor throw;
                // the catch stores this as an error in the column instead of failing the whole
                // read.
                protoColumn.AddDateTime(new DateTime(array3[0], array3[1], array3[2],
                    array3[3], array3[4], array3[5], DateTimeKind.Utc));
            }
            catch (Exception ex)
            {
                protoColumn.AddError("Bad date/time format: " + ex.Message);
            }

            return Task.CompletedTask;
        }

        // Any value that does not match the datetime pattern is passed to the column's general
        // parser.
        protoColumn.AddParse(text2);
        return Task.CompletedTask;
    }

    /// <summary>Retrieves info about all available Google Analytics accounts.</summary>
    /// <returns>A list of <see cref="T:Morph.DataDrivers.GoogleApi.Analytics.GaAccount" />.</returns>
    public async Task<IList<GaAccount>> GetAllAccounts(System.Threading.CancellationToken token)
    {
        // Each lookup creates a new helper driver from the same connector rather than using this
        // driver's executors.
        return await new GoogleUniversalAnalyticsAccountsDriver(_connector).GetAllAccounts(token);
    }

    /// <summary>Retrieves info about all available Google Analytics segments.</summary>
    /// <returns>A list of <see cref="T:Morph.DataDrivers.GoogleApi.Analytics.GaSegment" />.</returns>
    public async Task<IList<GaSegment>> GetAllSegments(System.Threading.CancellationToken token)
    {
        return await new GoogleUniversalAnalyticsSegmentsDriver(_connector).GetAllSegments(token);
    }

    /// <summary>Retrieves info about all available Google Analytics columns.</summary>
    /// <returns>A list of <see cref="T:Morph.DataDrivers.GoogleApi.Analytics.GaColumn" />.</returns>
    public async Task<IList<GaColumn>> GetAllColumns(System.Threading.CancellationToken token)
    {
        return await new GoogleUniversalAnalyticsColumnsDriver(_connector).GetAllColumns(token);
    }

    public async Task<Field[]> GetData(string id, DateTime startDate, DateTime endDate, string[] metrics, string[] dimensions, System.Threading.CancellationToken token)
    {
        if (id == null)
        {
            throw new ArgumentNullException("id");
        }

        if (metrics == null)
        {
            throw new ArgumentNullException("metrics");
        }

        if (dimensions == null)
        {
            throw new ArgumentNullException("dimensions");
        }

        // At least one metric is required. Blank entries are dropped when the list is joined, so {
        // "ga:users", " ", "ga:sessions" } becomes "ga:users,ga:sessions".
        if (!metrics.Any())
        {
            throw new Exception("Parameters params.Metrics cannot be empty");
        }

        // A bare view id gets the "ga:" prefix, so "12345" becomes "ga:12345"; ids that already
        // have it are left unchanged.
        if (!id.StartsWith("ga:"))
        {
            id = "ga:" + id;
        }

        QueryArgs queryArgs = new()
        {
            [Morph.DataDrivers.Common.Uri.QueryArg.Id] = id,
            [Morph.DataDrivers.Common.Uri.QueryArg.StartDate] = startDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            [Morph.DataDrivers.Common.Uri.QueryArg.EndDate] = endDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            [Morph.DataDrivers.Common.Uri.QueryArg.Metrics] = string.Join(",", metrics.Where((string a) => !string.IsNullOrWhiteSpace(a)))
        };
        // The Dimensions argument is set only when the array has entries, and GetDataEndpoint adds
        // the "dimensions" parameter only when that argument is present.
        if (dimensions.Any())
        {
            queryArgs[Morph.DataDrivers.Common.Uri.QueryArg.Dimensions] = string.Join(",", dimensions.Where((string a) => !string.IsNullOrWhiteSpace(a)));
        }

        return await _fieldReader.GetFieldsAsync(queryArgs, Morph.DataDrivers.Integrators.FilterArgs.None, token);
    }

    private string GetManagementEndpoint(IntegratorContext a)
    {
        if (a.QueryArgs.Contains(Morph.DataDrivers.Common.Uri.QueryArg.Next))
        {
            return a.QueryArgs[Morph.DataDrivers.Common.Uri.QueryArg.Next];
        }
        // Builds the first-page URL by appending the required Endpoint argument to the management
        // base path; later pages use the stored nextLink.
        return "https://www.googleapis.com/analytics/v3/management/" + a.QueryArgs.GetRequired(Morph.DataDrivers.Common.Uri.QueryArg.Endpoint, null);
    }

    private string GetGoalsEndpoint(IntegratorContext a)
    {
        if (a.QueryArgs.Contains(Morph.DataDrivers.Common.Uri.QueryArg.Next))
        {
            return a.QueryArgs[Morph.DataDrivers.Common.Uri.QueryArg.Next];
        }
        return "https://www.googleapis.com/analytics/v3/management/goals";
    }

    private string GetDataEndpoint(IntegratorContext a)
    {
        if (a.QueryArgs.Contains(Morph.DataDrivers.Common.Uri.QueryArg.Next))
        {
            StringBuilder nextBuilder = new StringBuilder(a.QueryArgs[Morph.DataDrivers.Common.Uri.QueryArg.Next]);
            return nextBuilder.ToString();
        }
        // The id is prefixed again here because the endpoint reads it from QueryArgs, which may
        // come from callers other than GetData.
        string text = a.QueryArgs.GetRequired(Morph.DataDrivers.Common.Uri.QueryArg.Id, null);
        if (!text.StartsWith("ga:"))
        {
            text = "ga:" + text;
        }
        StringBuilder stringBuilder = new StringBuilder("https://www.googleapis.com/analytics/v3/data/ga");
        // The first request always starts at index 1; later pages come only from nextLink, so the
        // paging position never has to be tracked here.
        QueryArgs.BuildQueryString(stringBuilder, ("ids", text), ("start-date", a.QueryArgs.GetRequired(Morph.DataDrivers.Common.Uri.QueryArg.StartDate, null)), ("end-date", a.QueryArgs.GetRequired(Morph.DataDrivers.Common.Uri.QueryArg.EndDate, null)), ("metrics", a.QueryArgs.GetRequired(Morph.DataDrivers.Common.Uri.QueryArg.Metrics, null)), ("start-index", "1"));
        // Dimensions, sort, filter and segment are appended only when they are present in QueryArgs.
        a.QueryArgs.AppendParameterValuesToQuery(stringBuilder, (Morph.DataDrivers.Common.Uri.QueryArg.Dimensions, "dimensions"), (Morph.DataDrivers.Common.Uri.QueryArg.Sort, "sort"), (Morph.DataDrivers.Common.Uri.QueryArg.Filter, "filters"), (Morph.DataDrivers.Common.Uri.QueryArg.Segment, "segment"));
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Test that extracts all available accounts and ensures that the view specified in the parameters is among their views.
    /// </summary>
    public async Task Test(System.Threading.CancellationToken token)
    {
        // Gathers every view id from every property of every account, treating null property or
        // view arrays as empty. The check throws when none of these ids equals the connector's
        // ViewId, and also when there are no views at all, because All on an empty sequence is
        // true.
        if ((await GetAllAccounts(token)).SelectMany(delegate (GaAccount account)
            {
                GaProperty[]? properties = account.Properties;
                return (properties == null) ? Enumerable.Empty<string>() : properties.SelectMany(delegate (GaProperty property)
                {
                    GaView[]? views = property.Views;
                    return (views == null) ? Enumerable.Empty<string>() : views.Select((GaView view) => view.Id);
                });
            }).All(IsOtherView))
        {
            throw new Exception("Google returned accounts with no views. Review and adjust permissions in Google. Ensure that the user associated with login credentials has Read&Analyze or higher.");
        }
    }

    /// <summary>Dispose all unmanaged resources</summary>
    public override void Dispose()
    {
        // The client is set to null after disposal, so a second Dispose call does nothing.
        _httpClient?.Dispose();
        _httpClient = null;
    }

    /// <summary>
    /// Predicate that tests that a string is not identical to the <see cref="P:Morph.CSContracts.DataConnectors.GoogleAnalyticsDataConnector.ViewId" />.
    /// </summary>
    private bool IsOtherView(string a)
    {
        return a != _connector.ViewId;
    }
}
