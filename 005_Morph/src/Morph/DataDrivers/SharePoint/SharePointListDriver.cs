/*
 * Reads and writes the items of a SharePoint list over its REST API through one shared
 * IntegratorRequestService, which is built in the constructor over a single HttpClient and set up
 * for the connector's auth flow. Imports send GetItems POSTs page by page, keyed by the highest
 * item ID seen so far, then resolve lookups and turn each JSON item into a dataset row. Updates
 * send one POST per dataset row. Deletes and truncation send multipart batches of up to 100 IDs.
 * Import, update, delete and truncate each first fetch a form digest from ContextInfo and send it
 * as X-RequestDigest on their POSTs. Dispose releases the HttpClient.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common.Azure;
using Morph.DataDrivers.Common.Uri;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.SharePoint.SharePointHelpers;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

#nullable enable

namespace Morph.DataDrivers.SharePoint {
  public partial class SharePointListDriver : IDisposable {
    /// <summary>
    /// Row cap for a single read query; unbounded imports and ID enumeration ask for this many
    /// items per page.
    /// </summary>
    public const int MaxInboundBatchSize = 5000;
    /// <summary>
    /// Most item IDs put into one delete batch request; for example, 250 IDs go out as batches of
    /// 100, 100 and 50.
    /// </summary>
    public const int MaxOutboundBatchSize = 100;
    /// <summary>
    /// Name of the built-in item ID property, read from every JSON item and used as the paging key.
    /// </summary>
    public const string BuiltinIdColName = "ID";

    /// <summary>
    /// Connection settings; the Basic auth provider reads the user name and password from it on
    /// demand.
    /// </summary>
    private readonly SharePointDataConnector dataConnector;
    private readonly HttpClient httpClient;
    private readonly IntegratorRequestService integratorRequestService;
    /// <summary>
    /// Pagination executor built in the constructor; it follows next links instead of item IDs.
    /// </summary>
    private readonly QueryExecutor sequenceHelper;
    /// <summary>
    /// Site or subsite base URL, prepared once; every API URL in this class is built from it.
    /// </summary>
    private readonly string listApiUrl;

    /// <summary>
    /// Throws ArgumentNullException for a null connector before anything else is created.
    /// </summary>
    public SharePointListDriver(SharePointDataConnector dataConnector) {
      this.dataConnector = dataConnector ?? throw new ArgumentNullException("dataConnector");
      // Joins the site URL and subsite into the base path that every later request is built from.
      listApiUrl = NixBasedPathUtil.PreparePath(SharePointUriHelper.CreateSubSiteUrl(dataConnector.SiteUrl, dataConnector.Subsite), true, false, false);
      // Built for every flow, but it is only passed to the request service in the MFA case below.
      var azureAuth = SharePointAuthenticator.BuildFrom(dataConnector);
      // The handler carries credentials for both flows. UseDefaultCredentials is set only for
      // WindowsCredentials, so Basic sends the given user name and password.
      if(dataConnector.AuthFlow == SharePointAuthFlow.WindowsCredentials || dataConnector.AuthFlow == SharePointAuthFlow.Basic) {
        // PreAuthenticate sends credentials with the first request instead of waiting for a
        // challenge, and redirects are followed.
        var httpClientHandler = new HttpClientHandler() {
          UseDefaultCredentials = dataConnector.AuthFlow == SharePointAuthFlow.WindowsCredentials,
          Credentials = new NetworkCredential(dataConnector.UserName, dataConnector.Password),
          PreAuthenticate = true,
          AllowAutoRedirect = true
        };
        httpClient = new HttpClient(httpClientHandler);
      } else {
        // MFA and ApplicationSecret use a plain client, and authorization comes from the request service
        // configuration below.
        httpClient = new HttpClient();
      }
      // Every request carries these two headers, so answers come back as verbose OData JSON unless
      // a request sets its own Accept. Up to 4 requests run at once, throttling is off, and failed
      // requests are retried up to 3 times under the RFC 2616 retry strategy, with errors mapped
      // by SharePointErrorService.
      integratorRequestService = IntegratorRequestService
        .ForClient(httpClient)
        .WithCustomRequestHeaders(new Dictionary<string, string>() { { "User-Agent", "EasyMorph" }, { "Accept", "application/json;odata=verbose" } })
        .ConfigureAuth(authBuilder => {
          // Windows credentials come from the handler, so no Authorization header is added; Basic
          // reads credentials through delegates at send time; MFA uses the Azure authenticator;
          // ApplicationSecret sets no provider here.
          switch(dataConnector.AuthFlow) {
            case SharePointAuthFlow.WindowsCredentials:
              authBuilder.NoAuthorization();
              break;
            case SharePointAuthFlow.Basic:
              authBuilder.UseBasicProvider(() => this.dataConnector.UserName, () => this.dataConnector.Password);
              break;
            case SharePointAuthFlow.MFA:
              authBuilder.UseAzureAuthenticator(azureAuth);
              break;
            case SharePointAuthFlow.ApplicationSecret:
              break;
          }
        })
        .LimitConcurrency(4)
        .NoThrottling()
        .UsingRfc2616RetryStrategy(3)
        .WithErrorService(new SharePointErrorService());
      // The first request uses RawQuery; after each page the first next link found (__next, then
      // next, then @odata.nextLink) is stored as Next, so the following request uses it. Paging
      // stops when none of the three is present.
      sequenceHelper = QueryExecutor.Create(integratorRequestService)
        .UsingQuery(ctx => ctx.QueryArgs.Contains(QueryArg.Next) ? ctx.QueryArgs[QueryArg.Next] : ctx.QueryArgs[QueryArg.RawQuery])
        .UsingPagination(
          (ctx, json) => json.Value<string?>("__next") is not null || json.Value<string?>("next") is not null || json.SelectToken("@odata.nextLink") is not null,
          (ctx, json) => ctx.QueryArgs[QueryArg.Next] = json.Value<string?>("__next") ?? json.Value<string?>("next") ?? json.Value<string?>("@odata.nextLink"));
    }

    /// <summary>
    /// POSTs an empty body to ContextInfo and returns the form digest that write requests and
    /// GetItems queries send as X-RequestDigest.
    /// </summary>
    private async Task<string> GetFormatDigestAsync(CancellationToken cancellationToken) {
      var url = SharePointUriHelper.CreateApiUrl(listApiUrl, $"ContextInfo");
      var json = await integratorRequestService.PostRequest(url).NoBody().ExecuteGetJToken(cancellationToken);
      // The answer is verbose (d.GetContextWebInformation), as the request's Accept header asks, or plain.
      var digest = (string?)(json.SelectToken("FormDigestValue") ?? json.SelectToken("d.GetContextWebInformation.FormDigestValue"));
      // An empty digest is rejected just like a missing one, so callers always get a usable value.
      if(string.IsNullOrEmpty(digest)) {
        throw new InvalidOperationException("No form digest on ContextInfo request!");
      }
      return digest!;
    }

    #region Listing list entities
    /// <summary>
    /// Loads the titles of the columns of the list
    /// </summary>
    /// <param name="listTitle">List title</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <param name="removeReadOnlyColumns">Controls whether the names of the read-only columns should be returned: TrueToRemove-remove read only columns, FalseToKeep-keep read only columns</param>
    /// <returns></returns>
    public async Task<string[]> GetColumnTitlesAsync(string listTitle, CancellationToken cancellationToken, bool removeReadOnlyColumns) {
      // Cancellation is checked before any request; a null or empty title returns an empty array
      // and makes no call.
      cancellationToken.ThrowIfCancellationRequested();
      if(string.IsNullOrEmpty(listTitle)) {
        return Array.Empty<string>();
      }
      var columns = await LoadColumnsInfoAsync(listTitle, cancellationToken);
      cancellationToken.ThrowIfCancellationRequested();
      // Whether read-only columns are dropped is left to ColumnMappingHelpers, according to the
      // flag.
      return ColumnMappingHelpers.SanitizedColumnNames(columns.Values, removeReadOnlyColumns);
    }
    #endregion
    #region Loading dataset
    /// <summary>
    /// Loads list dataset
    /// </summary>
    /// <param name="options">Load options</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns></returns>
    public async Task<Field[]> LoadDatasetAsync(SharePointListImportDriverOptions options, CancellationToken cancellationToken) {
      // Builds the column list and query options, loads every matching item, resolves lookups, and
      // then fills one row per JSON object.
      cancellationToken.ThrowIfCancellationRequested();
      var (columns, filter, orderBy, limit, loadAll, infos) = await LoadListContextAsync(options.ListTitle, options, cancellationToken);
      // The ID column, when asked for, comes first; this order has to match the order in which the
      // loop below fills each row.
      var columnNames = (options.ImportId
        ? new[] { BuiltinIdColName }.Concat(columns.Select(column => column.GetThirdPart()))
        : columns.Select(column => column.GetThirdPart())).ToArray();
      // The buffer is disposed on return, after ToDataset has produced the result.
      using var dataset = new BufferedDataset(columnNames);
      var results = await LoadJObjectResultsAsync(options.ListTitle, columns, filter, orderBy, limit, loadAll, options.ImportId, cancellationToken);
      // Lookup fields in the loaded objects are resolved before conversion, so the converter sees
      // the resolved values.
      await ResolveLookupsAsync(results, infos, cancellationToken);
      // The offset is fetched only when the connector asks for SharePoint time; if that lookup
      // fails it is null and values are converted without it.
      int? offset = dataConnector.UseSharePointTimezoneOnImport ? await LoadTimezoneOffsetAsync(cancellationToken) : null;
      // Tokens that are not JSON objects produce no row.
      foreach(var jObject in results.OfType<JObject>()) {
        var item = new object?[columnNames.Length];
        int j = 0;
        if(options.ImportId) {
          // An ID that does not parse gives a null cell, and the row is still added.
          item[j++] = int.TryParse((string?)jObject[BuiltinIdColName], out var idval) ? idval : null;
        }
        foreach(var column in columns) {
          item[j++] = FieldValueConverter.GetJsonFieldValue(jObject, column.GetFirstPart(), column.GetSecondPart(), offset);
        }
        dataset.AppendRow(item, false, false, false);
      }
      return dataset.ToDataset(cancellationToken);
    }

    /// <summary>
    /// Turns a lookup token into (id, value) pairs. JSON null gives nothing. An object yields its
    /// display value if one of five keys holds one; otherwise its ID key is handled below. Arrays
    /// recurse per element, and an empty array yields one (null, "") pair. A separated string of
    /// integers yields one ID per part; any other separated string is read as id/value pairs. A
    /// lone positive integer yields (id, null), and other strings yield (null, text).
    /// </summary>
    private static IEnumerable<(int? Id, string? Value)> EnumerateLookupValues(JToken? token) {
      if(token is null || token.Type == JTokenType.Null) {
        yield break;
      }
      if(token is JObject obj) {
        var value = obj[StringResolver.Lookup(-1523454440)]
          ?? obj[StringResolver.Lookup(-1523462538)]
          ?? obj[StringResolver.Lookup(-1523427239)]
          ?? obj[StringResolver.Lookup(-1523390135)]
          ?? obj[StringResolver.Lookup(-1523441752)];
        if(value is not null && value.Type != JTokenType.Null) {
          yield return (null, (string?)value);
          yield break;
        }
        // With no display value, the object's ID token goes on through the array and string
        // handling below; if none of the ID keys is present, nothing is yielded.
        token = obj[StringResolver.Lookup(-1523454901)]
          ?? obj[StringResolver.Lookup(-1523507662)]
          ?? obj[StringResolver.Lookup(-1523382343)]
          ?? obj[BuiltinIdColName];
        if(token is null || token.Type == JTokenType.Null) {
          yield break;
        }
      }
      if(token is JArray array) {
        if(array.Count == 0) {
          // An empty array still yields one empty value, so callers can tell an explicitly empty
          // lookup from a missing one.
          yield return (null, string.Empty);
        }
        foreach(var child in array) {
          foreach(var item in EnumerateLookupValues(child)) {
            yield return item;
          }
        }
        yield break;
      }
      var text = (string?)token;
      if(string.IsNullOrEmpty(text)) {
        yield break;
      }
      var separator = StringResolver.Lookup(-1523454410);
      if(text.Contains(separator)) {
        var parts = text.Split(new[] { separator }, StringSplitOptions.None);
        // With separator S, "5S7" yields (5, null) and (7, null). A "0" part yields (null, "0"),
        // because its JValue is a string but not a positive ID.
        if(parts.All(part => int.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))) {
          foreach(var part in parts) {
            foreach(var item in EnumerateLookupValues(new JValue(part))) {
              yield return item;
            }
          }
        } else {
          // "5SAlphaS7SBeta" yields (5, "Alpha") and (7, "Beta"). A pair whose ID is not a
          // positive integer is skipped, and a trailing ID with no value gives (7, null).
          for(var i = 0; i < parts.Length; i += 2) {
            if(int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) && id > 0) {
              yield return (id, i + 1 >= parts.Length || string.IsNullOrEmpty(parts[i + 1]) ? null : parts[i + 1]);
            }
          }
        }
        yield break;
      }
      // A numeric token that is zero or negative yields nothing, because the string fallback below
      // only takes string tokens.
      if(int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var singleId) && singleId > 0) {
        yield return (singleId, null);
        yield break;
      }
      if(token.Type == JTokenType.String) {
        yield return (null, text);
      }
    }

    /// <summary>
    /// For example, limit 0 or 6000 counts as unbounded and limit 200 does not; loadAll always
    /// does.
    /// </summary>
    private static bool IsUnboundedLoad(bool loadAll, int limit) {
      return loadAll || limit == 0 || limit > MaxInboundBatchSize;
    }

    /// <summary>
    /// Collects choice values. A JArray gives its non-blank strings as they are. An object adds its
    /// choices array and then scans its schema text for repeated markers, with duplicates removed.
    /// A null token gives an empty array.
    /// </summary>
    private static string[] ParseChoices(JToken? token) {
      if(token is null) {
        return Array.Empty<string>();
      }
      if(token is JArray array) {
        // Blank entries are dropped, but duplicates stay, unlike the object branch below.
        return array.Values<string>().Where(s => !string.IsNullOrWhiteSpace(s)).ToArray()!;
      }
      var result = new List<string>();
      if(token[StringResolver.Lookup(-1523508609)] is JArray choices) {
        result.AddRange(choices.Values<string>().Where(s => !string.IsNullOrWhiteSpace(s))!);
      }
      var schema = (string?)token[StringResolver.Lookup(-1523457270)];
      if(!string.IsNullOrWhiteSpace(schema)) {
        var position = 0;
        while(true) {
          // Marker searches ignore case; each pass starts at the last position so the scan moves
          // forward and ends when no marker is left.
          position = schema.IndexOf(StringResolver.Lookup(-1523508621), position, StringComparison.OrdinalIgnoreCase);
          if(position < 0) {
            break;
          }
          var start = schema.IndexOf(StringResolver.Lookup(-1523508638), position, StringComparison.OrdinalIgnoreCase);
          if(start < 0) {
            // Skipping 8 characters past an unfinished match keeps the next search from finding
            // the same marker again.
            position += 8;
            continue;
          }
          // The value starts six characters after the position of the opening match, and ends at
          // the next closing marker, which is matched with case.
          start += 6;
          var end = schema.IndexOf(StringResolver.Lookup(-1523336470), start, StringComparison.Ordinal);
          if(end < 0) {
            position += 8;
            continue;
          }
          var choice = schema.Substring(start, end - start);
          if(!string.IsNullOrWhiteSpace(choice)) {
            result.Add(choice);
          }
          position = end + 1;
        }
      }
      // Duplicates that differ only in case are collapsed, and the first spelling is kept.
      return result.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
    }

    /// <summary>
    /// Sends one GetItems-style POST with the query text and returns the item objects along with
    /// the highest numeric ID among them; for example, IDs 3, 9 and 7 give 9. Items whose ID does
    /// not parse are returned but do not affect the maximum.
    /// </summary>
    private async Task<(List<JObject>, int?)> LoadListToJObjectListIterateOneTimeAsync(string listTitle, string queryText, string xFormDigest, CancellationToken cancellationToken) {
      var url = SharePointUriHelper.CreateApiUrl(listApiUrl, SharePointUriHelper.CreateListPath(listTitle, StringResolver.Lookup(-1523507675)));
      var payload = new JObject {
        [StringResolver.Lookup(-1523376132)] = new JObject {
          [StringResolver.Lookup(-1523456249)] = queryText,
        },
      };
      // This request sets its own Accept value and sends the form digest that the endpoint
      // requires.
      var responseJson = await integratorRequestService
        .PostRequest(url)
        .WithBody(new JsonCommand(payload))
        .WithRequestHeaders(new ReadOnlyArrayList<Tuple<string, IEnumerable<string>>>(new[] {
          Tuple.Create<string, IEnumerable<string>>("Accept", new SingleItemList<string>(StringResolver.Lookup(-1523455872))),
          Tuple.Create<string, IEnumerable<string>>("X-RequestDigest", new SingleItemList<string>(xFormDigest))
        }))
        .ExecuteGetJToken(cancellationToken);

      // The items array is taken from either of two response paths, so verbose and plain responses
      // both work; if neither is there, the result is empty.
      var finalListData = responseJson.SelectToken(StringResolver.Lookup(-1523456263)) as JArray
        ?? responseJson.SelectToken(StringResolver.Lookup(-1523410867)) as JArray
        ?? new JArray();

      var listItems = new List<JObject>(finalListData.Count);
      int? maxId = null;

      foreach(var obj in finalListData.OfType<JObject>()) {
        listItems.Add(obj);
        if(int.TryParse((string?)obj[BuiltinIdColName], out var iteratedDataItemId)) {
          maxId = maxId.HasValue ? Math.Max(maxId.Value, iteratedDataItemId) : iteratedDataItemId;
        }
      }
      return (listItems, maxId);
    }

    /// <summary>
    /// Reads the list page by page with a single form digest. Each query gets the highest ID from
    /// the previous page, and items are gathered until the limit is reached, a page comes back
    /// empty, or an unlimited page comes back short.
    /// </summary>
    private async Task<List<JObject>> LoadJObjectResultsAsync(string listTitle, IReadOnlyList<ConnectorKey> columns, string? filter, string? orderBy, int limit, bool loadAll, bool includeId, CancellationToken cancellationToken) {
      cancellationToken.ThrowIfCancellationRequested();
      var xFormDigest = await GetFormatDigestAsync(cancellationToken);
      var listItems = new List<JObject>(1024);
      int loadedSoFar = 0;
      int? maxId = null;

      var importUnbounded = IsUnboundedLoad(loadAll, limit);
      // Row limiting applies only to a positive limit without loadAll.
      var limitRows = !loadAll && limit > 0;

      do {
        cancellationToken.ThrowIfCancellationRequested();
        // With limit 12000 this gives 5000, 5000 and 2000, then 0, which ends the loop. Without a
        // limit every page asks for 5000.
        var top = limitRows ? Math.Min(MaxInboundBatchSize, Math.Max(0, limit - loadedSoFar)) : MaxInboundBatchSize;
        if(top <= 0) {
          break;
        }
        // The row-count argument always equals top: a load that is not unbounded has a limit from
        // 1 to 5000 and no loadAll, so limitRows is true.
        var queryText = QueryTextBuilder.BuildQueryText(
          columns,
          string.IsNullOrEmpty(filter) ? string.Empty : filter,
          string.IsNullOrEmpty(orderBy) ? StringResolver.Lookup(-1523457444) : orderBy,
          includeId,
          importUnbounded ? top : (limitRows ? top : MaxInboundBatchSize),
          maxId);
        var (partialListData, lastItemId) = await LoadListToJObjectListIterateOneTimeAsync(listTitle, queryText, xFormDigest, cancellationToken);
        if(partialListData.Count != 0) {
          listItems.AddRange(partialListData);
          loadedSoFar += partialListData.Count;
          maxId = lastItemId;
          // Unlimited: a full page of 5000 goes on and a 3100-item page stops. Limited: any
          // non-empty page goes on until loadedSoFar reaches the limit.
          if((!limitRows || loadedSoFar < limit) && (partialListData.Count >= top || limitRows)) {
            continue;
          }
        }
        break;
      } while(true);

      return listItems;
    }

    /// <summary>
    /// Adds the site's bias and daylight bias; a missing daylight bias counts as 0, so 300 and -60
    /// give 240. The values may sit under a wrapper property or at the top level. Any exception,
    /// cancellation included, gives null.
    /// </summary>
    private async Task<int?> LoadTimezoneOffsetAsync(CancellationToken cancellationToken) {
      try {
        var url = SharePointUriHelper.CreateApiUrl(listApiUrl, StringResolver.Lookup(-1523508071));
        var json = await integratorRequestService.GetRequest(url).ExecuteGetJToken(cancellationToken);
        var info = json[StringResolver.Lookup(-1523508114)] ?? json;
        var bias = (int?)info[StringResolver.Lookup(-1523470469)];
        var daylightBias = (int?)info[StringResolver.Lookup(-1523508132)];
        if(bias.HasValue) {
          return bias.Value + daylightBias.GetValueOrDefault();
        }
        return null;
      } catch {
        return null;
      }
    }

    /// <summary>
    /// Reads the site's locale ID from a property or a token path and returns that culture. A
    /// missing or non-integer ID throws, and an ID the runtime does not know throws with the
    /// CultureNotFoundException as inner exception.
    /// </summary>
    private async Task<CultureInfo> GetCurrentCultureAsync(CancellationToken cancellationToken) {
      var url = SharePointUriHelper.CreateApiUrl(listApiUrl, StringResolver.Lookup(-1523457975));
      var json = await integratorRequestService.GetRequest(url).ExecuteGetJToken(cancellationToken);
      var localeToken = json?[StringResolver.Lookup(-1523458026)] ?? json?.SelectToken(StringResolver.Lookup(-1523458039));
      if(localeToken is null || !int.TryParse(localeToken.ToString(), out var localeId)) {
        throw new Exception(StringResolver.Lookup(-1523507210));
      }
      try {
        return CultureInfo.GetCultureInfo(localeId);
      } catch(CultureNotFoundException ex) {
        throw new Exception($"{StringResolver.Lookup(-1523507296)}{localeId}{StringResolver.Lookup(-1523507357)}", ex);
      }
    }
    #endregion

    #region Export utils

    /// <summary>
    /// Pushes updates to a given list.
    /// </summary>
    /// <param name="listName">Name of the List being updated.</param>
    /// <param name="dataset">Dataset that is being mapped to List.</param>
    /// <param name="idColumnName">Name of the dataset column that holds the item IDs.</param>
    /// <param name="columnMappingMode">Column mapping mode.</param>
    /// <param name="columnMapping">Map of columns.</param>
    /// <param name="lookupResolutionMode">Lookup resolution mode.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>Returns <see cref="CommandResult"/> indicating success/failure of the operation.</returns>
    /// <exception cref="Exception">No columns to update or an item ID is not valid.</exception>
    public async Task<CommandResult> UpdateItemsAsync(string listName, Dataset dataset, string idColumnName, ExportDbColumnMappingMode columnMappingMode, NamePairCollection columnMapping, SharePointLookupResolutionMode lookupResolutionMode, CancellationToken token) {
      // Rows are processed one after another, with one POST each. An invalid ID stops the run at
      // that row after earlier rows are already updated. An empty ID column returns headers only
      // and sends no request.
      token.ThrowIfCancellationRequested();
      StringUtil.EnsureNonEmptyStringArgument(listName, "listName");

      var ids = dataset.GetField(idColumnName);
      var dataLength = ids.Length;
      if(dataLength == 0) {
        return CommandResult.OnlyHeaders(dataset)!;
      }

      var realColNames = await GetColumnsForUpdateOrDeleteOptionsAsync(listName, columnMappingMode, columnMapping, dataset, idColumnName, token);
      if(realColNames.Count == 0) {
        throw new Exception("No columns to import, list is not prepared for import");
      }

      var xFormDigest = await GetFormatDigestAsync(token);

      var columns = await LoadColumnsInfoAsync(listName, token);

      // The site culture is fetched only when a mapped column's type matches one of three type
      // names; otherwise null is passed to formatting.
      var cultureInfo = realColNames.Values.Any(name => columns.TryGetValue(name, out var info)
        && (string.Equals(info.GetPublisher(), StringResolver.Lookup(-1523421558), StringComparison.OrdinalIgnoreCase)
          || string.Equals(info.GetPublisher(), StringResolver.Lookup(-1523359423), StringComparison.OrdinalIgnoreCase)
          || string.Equals(info.GetPublisher(), StringResolver.Lookup(-1523379806), StringComparison.OrdinalIgnoreCase)))
        ? await GetCurrentCultureAsync(token)
        : null;

      // The resolver gets the same digest and resolution mode and is shared by all rows.
      var lookupResolver = new SharePointLookupResolver(listApiUrl, integratorRequestService, xFormDigest, lookupResolutionMode);

      for(var row = 0; row < dataLength; row++) {
        token.ThrowIfCancellationRequested();

        // The row number in the message is 1-based, matching the numbers passed to the converters.
        if(!int.TryParse(ids[row]?.ToString(), out var intId) || intId <= 0) {
          throw new Exception($"{StringResolver.Lookup(-1523462127)}{row + 1}{StringResolver.Lookup(-1523457409)}{idColumnName}{StringResolver.Lookup(-1523457427)}");
        }

        var jUpdateRows = new JArray();
        foreach(var (datasetColNameFrom, projectedColNameTo) in realColNames) {
          // The ID column and three other target names, compared without case, are never sent in
          // an update.
          if(string.Equals(projectedColNameTo, BuiltinIdColName, StringComparison.OrdinalIgnoreCase)
            || string.Equals(projectedColNameTo, StringResolver.Lookup(-1523454234), StringComparison.OrdinalIgnoreCase)
            || string.Equals(projectedColNameTo, StringResolver.Lookup(-1523451419), StringComparison.OrdinalIgnoreCase)
            || string.Equals(projectedColNameTo, StringResolver.Lookup(-1523451401), StringComparison.OrdinalIgnoreCase)) {
            continue;
          }
          // Dataset columns are matched without case; a mapping whose source column is missing is
          // skipped.
          var field = dataset.Fields.FirstOrDefault(f => string.Equals(f.Name, datasetColNameFrom, StringComparison.OrdinalIgnoreCase));
          if(field is null) {
            continue;
          }
          // A null cell is sent as an empty string.
          var colValue = field[row]?.Content ?? string.Empty;
          // A target missing from the column info leaves colDef null, so formatting is skipped
          // while the later steps still run.
          columns.TryGetValue(projectedColNameTo, out var colDef);
          var fieldType = colDef?.GetPublisher();
          if(colDef != null) {
            colValue = FieldValueConverter.FormatFieldValue(colDef, colValue, row + 1, cultureInfo);
          }
          // Each step works on the output of the one before: formatting, resolving through the
          // service, lookup value shaping for the mode, then choice normalization.
          colValue = await lookupResolver.ResolveFieldValueAsync(colDef, colValue, row + 1, token);
          colValue = FieldValueConverter.ResolveLookupValue(projectedColNameTo, fieldType, colValue, lookupResolutionMode);
          colValue = FieldValueConverter.NormalizeChoiceValue(colDef, colValue);
          // Each column becomes one name/value object in the array sent for this item.
          jUpdateRows.Add(new JObject() {
            [StringResolver.Lookup(-1523470424)] = projectedColNameTo,
            [StringResolver.Lookup(-1523457612)] = colValue
          });
        }

        await UpdateListItemTypeItems(listName, intId, jUpdateRows, xFormDigest, token);
      }

      return new CommandResult(dataset, null);
    }

    /// <summary>
    /// POSTs the field-value array to the item path built from elementId, along with two fixed
    /// payload fields and extra headers. LabelExtractor throws if the response reports errors.
    /// </summary>
    private async Task UpdateListItemTypeItems(string listName, int elementId, JArray jUpdateRows, string xFormDigest, CancellationToken cancellationToken) {
      var payloadItem = new JObject {
        [StringResolver.Lookup(-1523452397)] = jUpdateRows,
        [StringResolver.Lookup(-1523452416)] = false,
        [StringResolver.Lookup(-1523452439)] = null
      };
      var url = SharePointUriHelper.CreateApiUrl(listApiUrl, SharePointUriHelper.CreateListPath(listName, $"{StringResolver.Lookup(-1523451886)}{elementId}{StringResolver.Lookup(-1523452368)}"));
      var json = await integratorRequestService
        .PostRequest(url)
        .WithBody(new JsonCommand(payloadItem))
        .WithRequestHeaders(new ReadOnlyArrayList<Tuple<string, IEnumerable<string>>>(new[] {
          Tuple.Create<string, IEnumerable<string>>("X-RequestDigest", new SingleItemList<string>(xFormDigest)),
          Tuple.Create<string, IEnumerable<string>>(StringResolver.Lookup(-1523457557), new SingleItemList<string>(StringResolver.Lookup(-1523457577))),
          Tuple.Create<string, IEnumerable<string>>(StringResolver.Lookup(-1523457587), new SingleItemList<string>(StringResolver.Lookup(-1523417848)))
        }))
        .ExecuteGetJToken(cancellationToken);
      LabelExtractor.ThrowOnErrors(json);
    }

    /// <summary>
    /// Update and delete map against the list's internal names, with both the dataset ID column and
    /// the built-in ID name passed to the mapping.
    /// </summary>
    private async Task<Dictionary<string, string>> GetColumnsForUpdateOrDeleteOptionsAsync(string listName, ExportDbColumnMappingMode columnMappingMode, NamePairCollection columnMapping, Dataset dataset, string idColumnName, CancellationToken cancellationToken) {
      var internalNames = await LoadInternalNamesAsync(listName, cancellationToken);
      return ColumnMappingHelpers.BuildColumnMapping(internalNames, columnMappingMode, columnMapping, dataset, idColumnName, BuiltinIdColName);
    }

    /// <summary>
    /// Deletes items.
    /// </summary>
    /// <param name="listName">List name.</param>
    /// <param name="dataset">Dataset.</param>
    /// <param name="idColumnName">Id column name.</param>
    /// <param name="token">Cancellatrion token.</param>
    /// <returns>Returns <see cref="CommandResult"/> indicating success/failure of the operation.</returns>
    /// <exception cref="Exception">An item ID is not valid.</exception>
    public async Task<CommandResult> DeleteItemsAsync(string listName, Dataset dataset, string idColumnName, CancellationToken token) {
      // Every ID is checked before the first delete is sent, so a single invalid ID means nothing
      // is deleted. Valid IDs go out in batches of MaxOutboundBatchSize.
      token.ThrowIfCancellationRequested();
      StringUtil.EnsureNonEmptyStringArgument(listName, "listName");
      var ids = dataset.GetField(idColumnName);
      var amount = ids.Length;
      if(amount == 0) {
        return CommandResult.OnlyHeaders(dataset)!;
      }

      // The digest is fetched before validation, so an invalid ID still costs one ContextInfo
      // request.
      var xFormDigest = await GetFormatDigestAsync(token);

      var dataItemsIds = new List<int>(amount);
      for(var i = 0; i < amount; i++) {
        token.ThrowIfCancellationRequested();
        if(int.TryParse(ids[i]?.ToString(), out var dataItemId) && dataItemId > 0) {
          dataItemsIds.Add(dataItemId);
        } else {
          throw new Exception($"{StringResolver.Lookup(-1523462127)}{i + 1}{StringResolver.Lookup(-1523457409)}{idColumnName}{StringResolver.Lookup(-1523457427)}");
        }
      }

      for(var offset = 0; offset < dataItemsIds.Count; offset += MaxOutboundBatchSize) {
        var batch = dataItemsIds.Skip(offset).Take(MaxOutboundBatchSize).ToArray();
        await DeleteListItemsAsync(listName, batch, xFormDigest, token);
      }
      return new CommandResult(dataset, null);
    }

    /// <summary>
    /// Removes all the items from the list.
    /// </summary>
    /// <param name="listName">The list name.</param>
    /// <param name="inputDataset"></param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>Returns <see cref="CommandResult"/> indicating success/failure of the operation.</returns>
    public async Task<CommandResult> TruncateList(string listName, Dataset inputDataset, CancellationToken token) {
      // Streams every item ID from the list and deletes them in batches of 100 while it reads; for
      // example, 230 items give batches of 100, 100 and 30. The input dataset is returned
      // unchanged.
      token.ThrowIfCancellationRequested();
      StringUtil.EnsureNonEmptyStringArgument(listName, "listName");

      var xFormDigest = await GetFormatDigestAsync(token);

      var dataItemsIds = new List<int>(MaxOutboundBatchSize);

      await foreach(var dataItemId in this.EnumerateExportIdsFromListAsync(listName, token)) {
        token.ThrowIfCancellationRequested();
        dataItemsIds.Add(dataItemId);
        if(dataItemsIds.Count >= MaxOutboundBatchSize) {
          // The same list instance is reused, so it is cleared only after the awaited batch has
          // finished.
          await DeleteListItemsAsync(listName, dataItemsIds, xFormDigest, token);
          dataItemsIds.Clear();
        }
      }

      if(dataItemsIds.Count > 0) {
        await DeleteListItemsAsync(listName, dataItemsIds, xFormDigest, token);
      }
      return new CommandResult(inputDataset, null);
    }

    /// <summary>
    /// Yields every item ID in pages of MaxInboundBatchSize. It asks for no columns, only IDs, in
    /// the default order, and passes the previous page's highest ID into the next query. It stops
    /// on an empty page or a page without any parsable ID.
    /// </summary>
    private async IAsyncEnumerable<int> EnumerateExportIdsFromListAsync(string listName, [EnumeratorCancellation] CancellationToken cancellationToken) {
      cancellationToken.ThrowIfCancellationRequested();

      // This enumerator fetches its own digest, separate from the one its caller fetched.
      var xFormDigest = await GetFormatDigestAsync(cancellationToken);

      var columns = new List<ConnectorKey>();

      int? maxId = null;

      do {
        cancellationToken.ThrowIfCancellationRequested();
        var queryText = QueryTextBuilder.BuildQueryText(columns, string.Empty, StringResolver.Lookup(-1523457444), true, MaxInboundBatchSize, maxId);
        var (partialListData, lastItemId) = await LoadListToJObjectListIterateOneTimeAsync(listName, queryText, xFormDigest, cancellationToken);
        if(partialListData.Count == 0) {
          yield break;
        }
        foreach(var obj in partialListData.OfType<JObject>()) {
          if(int.TryParse((string?)obj[BuiltinIdColName], out var idval)) {
            yield return idval;
          }
        }
        maxId = lastItemId;
      } while(maxId.HasValue);
    }

    /// <summary>
    /// The batch body is disposed once the upload has returned.
    /// </summary>
    private async Task DeleteListItemsAsync(string listName, IEnumerable<int> dataItemsIds, string xFormDigest, CancellationToken cancellationToken) {
      using var body = BatchBuilder.BuildBatchBody(listApiUrl, listName, dataItemsIds, out var contentType);
      await UploadBatchAsync(body, contentType, xFormDigest, cancellationToken);
    }

    /// <summary>
    /// True only for four type names, compared without case.
    /// </summary>
    private static bool IsSpecialFieldType(string? fieldType) {
      return string.Equals(fieldType, StringResolver.Lookup(-1523454762), StringComparison.OrdinalIgnoreCase)
        || string.Equals(fieldType, StringResolver.Lookup(-1523359423), StringComparison.OrdinalIgnoreCase)
        || string.Equals(fieldType, StringResolver.Lookup(-1523379806), StringComparison.OrdinalIgnoreCase)
        || string.Equals(fieldType, StringResolver.Lookup(-1523357447), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Sends the payloads as one changeset and parses the IDs of the created items. If any payload
    /// carries items, a second batch sends them as JSON records tied to the new IDs by position.
    /// That pairing needs exactly one ID per payload: 3 payloads and 2 IDs throw.
    /// </summary>
    private async Task<IReadOnlyList<int>> UploadItemsAndGetIdsAsync(string payloadName, string changeSetName, IReadOnlyList<JsonPayload> payloads, string xFormDigest, CancellationToken cancellationToken) {
      await using var createStream = BatchBuilder.BuildChangeSetStream(changeSetName, payloads, out var createContentType);
      var createResponse = await UploadBatchAsync(createStream, createContentType, xFormDigest, cancellationToken);
      var ids = BatchBuilder.ParseSucceededIds(createResponse);
      if(!payloads.Any(payload => payload.GetItems() != null && payload.GetItems().Count > 0)) {
        return ids;
      }
      if(ids.Count != payloads.Count) {
        throw new InvalidOperationException($"{StringResolver.Lookup(-1523457461)}{ids.Count}{StringResolver.Lookup(-1523457490)}{payloads.Count}{StringResolver.Lookup(-1523457517)}");
      }
      var records = new List<JsonRecord>();
      for(var i = 0; i < payloads.Count; i++) {
        var items = payloads[i].GetItems();
        if(items != null && items.Count > 0) {
          records.Add(new JsonRecord(ids[i], items));
        }
      }
      await using var updateStream = BatchBuilder.BuildJsonBatchStream(listApiUrl, payloadName, records, out var updateContentType);
      await UploadBatchAsync(updateStream, updateContentType, xFormDigest, cancellationToken);
      return ids;
    }

    /// <summary>
    /// POSTs a multipart body to the batch endpoint, with the boundary taken from its content type,
    /// and reads the whole response as text. Batch errors are raised before the text is returned
    /// for ID parsing.
    /// </summary>
    private async Task<string> UploadBatchAsync(Stream content, string contentType, string xFormDigest, CancellationToken cancellationToken) {
      var url = SharePointUriHelper.CreateApiUrl(listApiUrl, StringResolver.Lookup(-1523457539));
      using var responseStream = await integratorRequestService
        .PostRequest(url)
        .WithBody(new StreamCommand(content, BatchBuilder.ExtractBoundary(contentType), true))
        .WithRequestHeaders(new ReadOnlyArrayList<Tuple<string, IEnumerable<string>>>(new[] {
          Tuple.Create<string, IEnumerable<string>>("X-RequestDigest", new SingleItemList<string>(xFormDigest)),
          Tuple.Create<string, IEnumerable<string>>(StringResolver.Lookup(-1523457557), new SingleItemList<string>(StringResolver.Lookup(-1523457577))),
          Tuple.Create<string, IEnumerable<string>>(StringResolver.Lookup(-1523457587), new SingleItemList<string>(StringResolver.Lookup(-1523417848))),
          Tuple.Create<string, IEnumerable<string>>("Accept", new SingleItemList<string>(StringResolver.Lookup(-1523455872)))
        }))
        .ExecuteGetStream(cancellationToken);
      // The stream is read as UTF-8 unless a byte order mark says otherwise.
      using var reader = new StreamReader(responseStream, Encoding.UTF8, true);
      var response = await reader.ReadToEndAsync(cancellationToken);
      // Cancellation is checked after reading and before error parsing, so a cancelled call does
      // not report batch errors.
      cancellationToken.ThrowIfCancellationRequested();
      BatchBuilder.ThrowBatchErrors(response);
      return response;
    }

    /// <summary>
    /// Reads the list metadata and returns the item type name from either of two token paths, or
    /// null if neither is present.
    /// </summary>
    private async Task<string?> LoadListItemType(string listTitle, CancellationToken cancellationToken) {
      var url = SharePointUriHelper.CreateApiUrl(listApiUrl, SharePointUriHelper.CreateListPath(listTitle, null) + StringResolver.Lookup(-1523457833));
      var listInfo = await integratorRequestService.GetRequest(url).ExecuteGetJToken(cancellationToken);
      return (string?)(listInfo.SelectToken(StringResolver.Lookup(-1523457875)) ?? listInfo.SelectToken(StringResolver.Lookup(-1523457912)));
    }

    /// <summary>
    /// Unlike update and delete, export maps against the full column info of the list.
    /// </summary>
    private async Task<Dictionary<string, string>> GetColumnsForExportAsync(string listName, ExportDbColumnMappingMode columnMappingMode, NamePairCollection columnMapping, Dataset dataset, string idColumnName, CancellationToken cancellationToken) {
      var columns = await LoadColumnsInfoAsync(listName, cancellationToken);
      return ColumnMappingHelpers.BuildMappingFromSource(columns, columnMappingMode, columnMapping, dataset, idColumnName, listName);
    }
    #endregion

    /// <summary>
    /// Disposing the HttpClient also disposes the credential handler it was built with.
    /// </summary>
    public void Dispose() {
      httpClient?.Dispose();
    }

    /// <summary>
    /// Holds the settings of one import: columns, list and view names, batch size, an incremental
    /// flag and per-column client options.
    /// </summary>
    private readonly record struct ListImportContext(IReadOnlyList<ConnectorKey> Columns, string ListName, string ViewName, int BatchSize, bool IsIncremental, IReadOnlyList<ClientOptions> Infos);

    /// <summary>
    /// Ties a column binding to a key string and a 64-bit ordinal.
    /// </summary>
    private sealed record ColumnKey(ColumnBinding Binding, string Key, long Ordinal);

    /// <summary>
    /// Pairs a column name and hidden flag with its source field and client options.
    /// </summary>
    private sealed record ColumnBinding(string Name, bool IsHidden, Field SourceField, ClientOptions Info);

    /// <summary>
    /// A numbered group of column keys.
    /// </summary>
    private sealed record ColumnGroup(int Index, IReadOnlyList<ColumnKey> Keys);
  }
}
#nullable disable
