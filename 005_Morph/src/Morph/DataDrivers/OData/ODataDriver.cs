/*
 * Lists and describes the contents of an OData service and imports entity data from it. Metadata
 * requests fetch the service's $metadata XML, which is parsed to list entity sets and singleton
 * collection navigations, or to build text columns that describe entity types and their
 * properties. Entity imports build a relative query URL with $filter, $select and $top, then hand
 * it to a paging field reader that follows @odata.nextLink and flattens each JSON record into
 * dotted column names. The constructor picks the HttpClient and the authentication from the
 * connector kind, and the instance owns that client until Dispose.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Microsoft.IdentityModel.Tokens;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common.Azure;
using Morph.DataDrivers.Common.Converters;
using Morph.DataDrivers.Common.Uri;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.WebRequests;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.OData;

/// <summary>
/// Holds one HttpClient and one configured field reader per connector, so an instance can serve
/// several imports in turn.
/// </summary>
public sealed class ODataDriver : IDisposable
{
    /// <summary>
    /// Shared by the request pipeline built in the constructor and by GetMetaDataAsync, which sends
    /// on it directly; Dispose sets it to null.
    /// </summary>
    HttpClient _httpClient;
    /// <summary>
    /// Assigned only for a Microsoft connector, inside the ConfigureAuth callback, and read by
    /// GetMetaDataAsync when _isMicrosoft is true.
    /// </summary>
    AzureInteractiveAuthenticator _azureInteractiveAuthenticator;
    /// <summary>
    /// The only path by which ImportEntity reads rows: query executor, page following and JSON
    /// record parsing are wired together once here.
    /// </summary>
    readonly FieldReader _fieldReader;
    /// <summary>
    /// Appended after a slash to ServiceBaseUri, so a base of "svc" gives "svc/$metadata".
    /// </summary>
    public readonly string MetadataEndpoint = "$metadata";

    /// <summary>
    /// Every metadata URL and every first-page query URL is built as this value plus "/" plus a
    /// relative part.
    /// </summary>
    public readonly string ServiceBaseUri;
    bool _isMicrosoft;

    public ODataDriver(MicrosoftODataConnector microsoftODataConnector) : this((DataConnectorBase)microsoftODataConnector) { }

    public ODataDriver(WebLocationDataConnector webLocationDataConnector) : this((DataConnectorBase)webLocationDataConnector) { }

    /// <summary>
    /// The choice is collapsed to whichever connector it holds, then handled like the matching
    /// typed constructor.
    /// </summary>
    public ODataDriver(FSharpChoice<MicrosoftODataConnector, WebLocationDataConnector> choice) : this(DataConnectorHelpers.CollapseToConnector(choice)) { }

    /// <summary>
    /// Handles the two connector kinds in two switches: the first sets the base URL and client, the
    /// second, inside the auth callback, sets the authentication.
    /// </summary>
    private ODataDriver(DataConnectorBase connector)
    {
        switch (connector) {
            case MicrosoftODataConnector microsoftODataConnectorCs:
            ServiceBaseUri = microsoftODataConnectorCs.BaseUrl;
            // A plain client is enough here because authorization comes from the Azure
            // authenticator rather than from client settings.
            _httpClient = new HttpClient();
            break;

            case WebLocationDataConnector oDataWebLocationDataConnector:
            ServiceBaseUri = oDataWebLocationDataConnector.BaseUrl;
            // The client is built from the web location's own settings with a fresh cookie
            // container, so cookies are not shared between driver instances.
            _httpClient = WebRequestHttpClientBuilder.BuildHttpClient(oDataWebLocationDataConnector, new CookieContainer(), new WebRequestValidationContext(), 1);
            break;

        }

        // Every entity request goes through this pipeline: custom User-Agent, connector-specific
        // auth, at most 4 concurrent requests, no throttling, up to 3 retries and OData error
        // handling. The page selector uses the Next argument once a nextLink has been stored;
        // otherwise it builds the first-page URL from the base URI and the raw relative query.
        var requestConfig = QueryExecutor.Create(IntegratorRequestService.ForClient(_httpClient)
            .WithCustomRequestHeaders(new Dictionary<string, string>
                {
                    { "User-Agent", StringResolver.Lookup(-1523377920) }
                })
            .ConfigureAuth(authBuilder =>
                {
                    switch (connector) {
                        case MicrosoftODataConnector microsoftODataConnectorCs:
                        // Metadata requests bypass this pipeline, so the flag tells
                        // GetMetaDataAsync to attach the Azure bearer token itself.
                        _isMicrosoft = true;
                        _azureInteractiveAuthenticator = MicrosoftODataAuthenticator.BuildFrom(microsoftODataConnectorCs);
                        authBuilder.UseAzureAuthenticator(_azureInteractiveAuthenticator);
                        break;

                        case WebLocationDataConnector oDataWebLocationDataConnector:
                        var connectorInternal = oDataWebLocationDataConnector;

                        // Basic and WindowsIntegrated share the same login and password providers.
                        // The lambdas read the connector's properties each time they are invoked,
                        // not once at setup.
                        switch (connectorInternal.AuthenticationType) {
                            case WebLocationAuthenticationType.Basic:
                            case WebLocationAuthenticationType.WindowsIntegrated:
                            authBuilder.UseBasicProvider(() => connectorInternal.Login, () => connectorInternal.Password);
                            break;

                            case WebLocationAuthenticationType.None:
                            authBuilder.NoAuthorization();
                            break;

                            case WebLocationAuthenticationType.OAuth2:
                            authBuilder.UseOAuth2(connectorInternal);
                            break;

                            case WebLocationAuthenticationType.ApiKey:
                            // The API key is sent through the bearer token provider; the
                            // provider's argument is ignored.
                            authBuilder.UseBearerTokenProvider(_ => connectorInternal.ApiKey);
                            break;

                        }
                        break;

                    }
                })
            .LimitConcurrency(4)
            .NoThrottling()
            .UsingRfc2616RetryStrategy(maxRetryCount: 3)
            .WithErrorService(new ODataErrorService()))
            .RequestPagesUsingSelector(context => context.QueryArgs.Contains(QueryArg.Next) ? context.QueryArgs[QueryArg.Next] : ServiceBaseUri + "/" + context.QueryArgs[QueryArg.RawQuery]);

        // Keeps requesting pages while the last page carries @odata.nextLink and no top-rows
        // preference is set. Each link found is stored as QueryArg.Next, which the page selector
        // then uses as the next URL. So with TopRowsFlag set, only the first page is fetched.
        var queryExecutor = requestConfig.FollowNextPages(
            (context, pageToken) => !(context.FilterArgs.GetFilteringProperty<TopRowsFlag>()?.IsPreferTopRows() ?? false) && pageToken.Value<string>("@odata.nextLink") != null,
            (context, pageToken) => context.QueryArgs[QueryArg.Next] = pageToken.Value<string>("@odata.nextLink"));

        // Each element under the response's "value" array is a record, and every record, whatever
        // its name, is passed to ParseToken.
        _fieldReader = FieldReader.Create(queryExecutor)
            .ReadPagesUsingJsonPath("$.value.*", registry =>
            {
                registry.UsingModifyRecordHandler(".*", (scope, rule, recordToken) => ParseToken(scope, recordToken));
            });
    }

    /// <summary>
    /// The token is read as a JValue, added to the column, and then used as a type hint for that
    /// column.
    /// </summary>
    static void AddJsonValue(JToken token, DynamicProtoColumn column)
    {
        var jValue = token.Value<JValue>();
        JsonValueConverter.AddJValue(column, jValue, false);
        JsonMappingBuilder.ApplyTypeHint(jValue, column);
    }

    /// <summary>
    /// Flattens an object recursively into dotted column names. For example, path "Orders" and
    /// {"Id":1,"Customer":{"Name":"A"}} add to "Orders.Id" and "Orders.Customer.Name". Scanning
    /// stops at the first property that is neither an object nor a value, such as an array, so
    /// properties after it in that object are not read.
    /// </summary>
    async Task ParseRow(ColumnScope session, string entityPath, JObject entityObject)
    {
        session.SetColumnFlag(entityPath, true);

        foreach (var jProperty in entityObject.Properties()) {
            if (jProperty.Value is JObject subObject) {
                await ParseRow(session, entityPath + "." + jProperty.Name, subObject);
            }
            else if (jProperty.Value is JValue jValue) {
                var columnName = entityPath + "." + jProperty.Name;
                var columnHandler = session.GetOrAddColumn(columnName, false);

                AddJsonValue(jValue, columnHandler);
            }
            else {
                return;
            }
        }
    }

    /// <summary>
    /// Names a token after the property that holds it. When the token is not a property value (for
    /// example an array element), its JSON path is used as the name instead.
    /// </summary>
    async Task ParseToken(ColumnScope scope, JToken recordToken)
    {
        var parentName = (recordToken?.Parent as JProperty)?.Name;
        // Columns are padded to the longest one, so columns filled by fewer records still line up
        // row by row.
        scope.SetPaddingMode(ColumnScope.PaddingMode.AlignToLongest);

        if (string.IsNullOrWhiteSpace(parentName)) {
            var fullPath = recordToken?.Path;
            parentName = fullPath;
        }

        // Only names listed in the scope's filter args produce columns; every other token is
        // skipped.
        if (string.IsNullOrWhiteSpace(parentName) || !scope.GetFilterArgs().Contains(parentName))
            return;

        // Takes the token's direct child values. Each child object becomes one row under
        // parentName, and children that are not objects are ignored.
        var dereferencedToken = recordToken.SelectTokens(".*").ToArray();
        if (ArrayHelpers.HasItems(dereferencedToken)) {
            foreach (var tokenChild in dereferencedToken.OfType<JObject>()) {
                await ParseRow(scope, parentName, tokenChild);
            }
            // The flag is set on parentName only after all its child objects have been parsed.
            scope.SetColumnFlag(parentName, true);
        }
        else if (recordToken is JArray jArray) {
            var childsTokens = jArray.SelectTokens(".*").ToArray();
            foreach (var tokenChild in childsTokens.OfType<JObject>()) {
                await ParseRow(scope, parentName, tokenChild);
            }
        }
        else if (recordToken is JObject jObject) {
            // When a column with this exact name already exists, the whole object is stored there
            // as JSON text instead of being flattened into sub-columns.
            if (scope.GetSchema().ContainsColumn(parentName))
                scope.GetOrAddColumn(parentName, false).Add(jObject.ToString());
            else
                await ParseRow(scope, parentName, jObject);
        }
        else {
            // A plain value fills the single column named after it.
            var column = scope.GetOrAddColumn(parentName, false);
            AddJsonValue(recordToken, column);
        }
    }

    /// <summary>
    /// Builds one row per entity set, plus one per distinct singleton collection navigation path,
    /// then turns the union of all row keys into text columns. A row gets an empty cell for every
    /// key it lacks.
    /// </summary>
    public async Task<Field[]> ImportEntities(ImportODataCommandEntities importODataAction, CancellationToken token)
    {
        var metadataXml = await GetMetaDataAsync(token);
        var doc = XDocument.Parse(metadataXml);

        var rows = new List<Dictionary<string, string>>();
        var allColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var entitySet in doc.Descendants().Where(x => x.Name.LocalName == "EntitySet")) {
            var entitySetName = (string)entitySet.Attribute("Name");
            if (string.IsNullOrWhiteSpace(entitySetName))
                continue;

            // Reads the set's type reference attribute, reduces it to a short type name and looks
            // it up; sets with no name or no resolvable type are skipped.
            var typeName = ODataMetadataHelper.ToShortTypeName((string)entitySet.Attribute(StringResolver.Lookup(-1523432854)));
            if (string.IsNullOrWhiteSpace(typeName))
                continue;

            var entityType = ODataMetadataHelper.FindType(doc, typeName);
            if (entityType != null)
                AddEntityRow(entityType, entitySetName);
        }

        // Compared case-insensitively, so a navigation path that appears twice gets only one row.
        // Entity set names are not checked against this set.
        var seenPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Only the navigation path and the target type name are used from each tuple.
        foreach (var (navigationPath, _, _, _, targetTypeName, _, _) in ODataMetadataHelper.EnumerateSingletonCollectionNavs(doc)) {
            if (!seenPaths.Add(navigationPath))
                continue;

            var targetType = ODataMetadataHelper.FindType(doc, targetTypeName);
            if (targetType != null)
                AddEntityRow(targetType, navigationPath);
        }

        var colBuilders = new Dictionary<string, ColumnBuilder>(StringComparer.OrdinalIgnoreCase);

        foreach (var col in allColumns) {
            colBuilders[col] = new ColumnBuilder(col);
        }

        foreach (var row in rows) {
            foreach (var col in allColumns) {
                // Every row adds exactly one cell to every column, which keeps all columns the
                // same length.
                colBuilders[col].Add(Cell.ToText(row.ContainsKey(col) ? row[col] : string.Empty));
            }
        }

        return colBuilders.Values.Select(b => b.ToField()).ToArray();

        // Captures doc, rows and allColumns from the enclosing method. Each call appends one row
        // and widens the column set with the row's keys.
        void AddEntityRow(XElement entityTypeElement, string entityName)
        {
            if (entityTypeElement == null)
                return;

            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // add/merge entity attributes
            foreach (var attr in entityTypeElement.Attributes()) {
                // Keys are attribute local names, so namespace prefixes are dropped and a later
                // attribute with the same local name overwrites an earlier one.
                dict[attr.Name.LocalName] = attr.Value;
            }
            // The type's Name is replaced by the set name or navigation path, so entity set
            // "Orders" of type "Order" gets Name "Orders". The type's own name is used only when
            // entityName is null.
            dict["Name"] = entityName ?? entityTypeElement.Attribute("Name")?.Value ?? string.Empty;

            // capture simple child elements
            foreach (var child in entityTypeElement.Elements()) {
                // Keys, navigation properties and the inline navigation container are left out.
                // Other child elements are flattened with dotted keys such as "Property.Name".
                if (child.Name.LocalName == "Key" || child.Name.LocalName == "NavigationProperty" || child.Name.LocalName == "InlineNavigationPropertyNames")
                    continue;
                AddXml(child, dict, child.Name.LocalName);
            }

            var inlineNavs = GetInlineNavigationPropertyNames(doc, entityTypeElement);
            if (inlineNavs.Count > 0) {
                // Inline navigation names, including those inherited from base types, are joined
                // into one cell separated by ", ".
                dict["InlineNavigations"] = string.Join(", ", inlineNavs);
            }

            rows.Add(dict);
            foreach (var key in dict.Keys) {
                allColumns.Add(key);
            }
        }
    }

    public async Task<List<string>> ImportEntities(CancellationToken token)
    {
        var metadataXml = await GetMetaDataAsync(token);
        return ParseEntitiesFromXml(metadataXml);
    }

    public async Task<Field[]> ImportEntityAttributes(ImportODataCommandEntityAttributes importCommand, CancellationToken token)
    {
        // The entity name is resolved from the module parameters and the action's first input.
        var entityName = importCommand.EntityName.GetTextValue(importCommand.Action.Module.Parameters, importCommand.Action.FirstInput, false);

        var metadataXml = await GetMetaDataAsync(token);
        var doc = XDocument.Parse(metadataXml);
        var entityType = ODataMetadataHelper.ResolveTypeForPath(doc, entityName);

        // Case-insensitive, so a property matches an inline navigation name whatever its casing.
        var inlineNavigationNames = new HashSet<string>(GetInlineNavigationPropertyNames(doc, entityType), StringComparer.OrdinalIgnoreCase);
        // Only elements named "Property" are selected here.
        var propertyElements = entityType.Elements().Where(x => x.Name.LocalName == "Property").ToList();

        // Collects every attribute name seen on any property. Each name becomes a column.
        var keyNames = new HashSet<string>();
        var rows = new List<Dictionary<string, string>>();

        foreach (var propertyElement in propertyElements) {
            var row = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var attr in propertyElement.Attributes()) {
                row[attr.Name.LocalName] = attr.Value;
                keyNames.Add(attr.Name.LocalName);
            }

            var propertyName = (string)propertyElement.Attribute("Name");
            if (!string.IsNullOrWhiteSpace(propertyName) && inlineNavigationNames.Contains(propertyName)) {
                // Marks inline navigation properties and registers the column, so every row gets a
                // cell for it.
                row["InlineNavigationPropertyNames"] = StringResolver.Lookup(-1523344565);
                keyNames.Add("InlineNavigationPropertyNames");
            }
            rows.Add(row);
        }

        // Gives every row every column, filling gaps with empty text. For example, if only
        // property A has "Nullable", property B's Nullable cell is empty.
        var projectedRows = rows
            .Select(row =>
            {
                var projected = new Dictionary<string, string>();
                foreach (var name in keyNames) {
                    projected[name] = row.ContainsKey(name) ? row[name] : string.Empty;
                }
                return projected;
            })
            .ToList();

        var colBuilders = new Dictionary<string, ColumnBuilder>();

        foreach (var name in keyNames) {
            colBuilders[name] = new ColumnBuilder(name);
        }

        foreach (var row in projectedRows) {
            foreach (var name in keyNames) {
                colBuilders[name].Add(Cell.ToText(row[name]));
            }
        }

        return colBuilders.Values.Select(b => b.ToField()).ToArray();
    }

    /// <summary>
    /// Any failure of the metadata request, including authentication and HTTP errors, is reported
    /// with the same message, and the original exception is not attached.
    /// </summary>
    public async Task TestConnectionAsync(CancellationToken token)
    {
        try {
            await GetMetaDataAsync(token);
        }
        catch (Exception) {
            throw new Exception("No sources found.");
        }
    }

    /// <summary>
    /// Sends a GET for ServiceBaseUri/$metadata on the shared client. Microsoft connectors add an
    /// Azure bearer token by hand, because this request does not pass through the configured
    /// pipeline.
    /// </summary>
    async Task<string> GetMetaDataAsync(CancellationToken token)
    {
        var uri = new StringBuilder(ServiceBaseUri + "/" + MetadataEndpoint);
        var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri.ToString());

        if (_isMicrosoft) {
            var accessToken = await _azureInteractiveAuthenticator.GetAccessTokenAsync(token);
            httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        }

        var httpResponseMessage = await _httpClient.SendAsync(httpRequestMessage, token);
        // The body is read before the status check, but it is returned only on success.
        var str = await httpResponseMessage.Content.ReadAsStringAsync(token);

        if (!httpResponseMessage.IsSuccessStatusCode)
            throw new Exception(GetErrorMessage(httpResponseMessage, ServiceBaseUri));

        // The response is accepted when the body contains "<edmx:Edmx" or "$metadata", compared
        // case-insensitively; any other body is rejected.
        if (!str.Contains("<edmx:Edmx", StringComparison.OrdinalIgnoreCase) && !str.Contains("$metadata", StringComparison.OrdinalIgnoreCase))
            throw new Exception($"Unknown metadata response from {uri}");

        return str;
    }

    /// <summary>
    /// Gives specific messages for 404, 401 and 403; any other status reports the URL, numeric code
    /// and reason phrase.
    /// </summary>
    static string GetErrorMessage(HttpResponseMessage response, string url)
    {
        return response.StatusCode switch
        {
            System.Net.HttpStatusCode.NotFound => "Resource not found. Please make sure the OData url is appropriate",
            System.Net.HttpStatusCode.Unauthorized => "Unable to connect to the server. Please check your credentials.",
            System.Net.HttpStatusCode.Forbidden => "Unable to connect to the server. You don't have access.",
            _ => $"Unable to connect to the server ({url}). Status Code: {(int)response.StatusCode},  Status Message: {response.ReasonPhrase}.",
        };
    }

    public async Task<List<string>> ImportEntityAttributes(string entityName, CancellationToken token)
    {
        var metadataXml = await GetMetaDataAsync(token);
        return GetEntityAttributes(metadataXml, entityName);
    }

    /// <summary>
    /// Returns entity set names plus "singleton/navigation" paths for each collection-typed
    /// navigation property declared directly on a singleton's type. For example, a singleton "me"
    /// with navigation "messages" of type Collection(...) gives "me/messages". Names are
    /// deduplicated case-insensitively.
    /// </summary>
    public static List<string> ParseEntitiesFromXml(string metadataXml)
    {
        var doc = XDocument.Parse(metadataXml);

        // EntitySet: Orders
        var normalEntitySets = doc.Descendants().Where(x => x.Name.LocalName == "EntitySet").Select(x => (string)x.Attribute("Name")).Where(name => !string.IsNullOrWhiteSpace(name));

        var singletonCollectionNavs = doc
            .Descendants()
            .Where(x => x.Name.LocalName == "Singleton")
            .SelectMany(singleton =>
            {
                var singletonName = (string)singleton.Attribute("Name");
                if (string.IsNullOrWhiteSpace(singletonName))
                    return Enumerable.Empty<string>();

                var singletonTypeAttr = (string)singleton.Attribute("Type");
                var singletonTypeName = ODataMetadataHelper.ToShortTypeName(singletonTypeAttr);
                var singletonType = ODataMetadataHelper.FindType(doc, singletonTypeName);
                if (singletonType == null)
                    return Enumerable.Empty<string>();

                return singletonType.Elements()
                    .Where(e => e.Name.LocalName == "NavigationProperty")
                    .Where(nav =>
                    {
                        var nType = (string)nav.Attribute("Type");
                        return !string.IsNullOrWhiteSpace(nType) && nType.StartsWith("Collection(", StringComparison.Ordinal);
                    })
                    .Select(nav => singletonName + "/" + (string)nav.Attribute("Name"));
            });

        // De-dup, case-insensitive
        return normalEntitySets.Concat(singletonCollectionNavs).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// Returns the structural property names of the path's type, including those gathered from base
    /// types, with blanks removed and duplicates dropped case-insensitively.
    /// </summary>
    public static List<string> GetEntityAttributes(string metadataXml, string entityPath)
    {
        var doc = XDocument.Parse(metadataXml);
        var entityType = ODataMetadataHelper.ResolveTypeForPath(doc, entityPath);

        return ODataMetadataHelper.CollectStructuralPropsWithBase(doc, entityType)
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    static bool IsODataV4(string metadataXml) => ODataMetadataHelper.IsODataV4(metadataXml);

    /// <summary>
    /// Looks up the property's EDM type in the metadata and maps it to the column type used when
    /// formatting filter literals.
    /// </summary>
    static ODataColumnType GetODataColumnType(string metadataXml, string entityPath, string columnName)
        => ODataTypeMapper.ToODataType(ODataMetadataHelper.GetEdmTypeForProperty(metadataXml, entityPath, columnName));

    /// <summary>
    /// Builds the relative entity URL with $filter, $select and $top options and reads all pages
    /// into fields. The top-rows count is also passed to the reader as a row limit.
    /// </summary>
    public async Task<Field[]> ImportEntity(ImportODataCommandEntity command, CancellationToken token)
    {
        // This text is both the route that is validated and the entity name used for metadata type
        // lookups.
        var url = command.EntityName.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput, false);

        var args = new List<(string key, string value)>();

        var metadataXml = await GetMetaDataAsync(token);
        var doc = XDocument.Parse(metadataXml);

        // ResolveEntityPath may replace an entity set name with a value from the set's metadata.
        // Validation below still checks the unresolved text.
        var urlBuilder = new StringBuilder(ResolveEntityPath(doc, url));

        if (ODataMetadataHelper.IsKnownRoute(doc, url, allowBareSingleton: true) == false)
            throw new InvalidOperationException($"The endpoint '{url}' is not valid. Please check the endpoint url and try again.");

        if (command.ODataFilters is { } oDataFilters && !CollectionUtil.IsListNullOrEmpty(oDataFilters)) {
            var whereSql = string.Empty;
            // The OData version is passed to each filter part, since literal syntax can differ
            // between versions.
            var isV4 = IsODataV4(metadataXml);

            foreach (var filter in oDataFilters) {
                var columnType = ODataColumnType.Unknown;
                // Only simple filters (a field compared with a constant) need the property's EDM
                // type to format their literal; other filter types pass Unknown.
                if (filter.FilterType == ODataFilterType.SimpleFilter) {
                    columnType = GetODataColumnType(metadataXml, url, filter.SelectedField);
                }

                // Each part begins with its own link ("and" or "or"; none for the first filter), so
                // the parts are joined by a space alone.
                whereSql += $"{filter.GetQueryPart(command.Action, columnType, isV4)} ";
            }

            // The trailing space is trimmed, so parts P1 and P2 become "P1 P2".
            args.Add(new ("$filter", whereSql.Trim()));
        }

        // $select is added only when the flag is true and the list is not empty. Names are joined
        // with commas and no spaces.
        if (command.ImportSelectedColumns is true) {
            var attributeCollections = command.AttributeCollections;
            if (!CollectionUtil.IsListNullOrEmpty(attributeCollections)) {
                args.Add(new ("$select", string.Join(",", attributeCollections)));
            }
        }

        var filterArgs = FilterArgs.None;
        // The count is read even when top rows are off; it is used only when ImportOnlyTopRows is
        // set.
        var countValue = command.TopRowsCount.GetIntValue(command.Action.Module.Parameters, command.Action.FirstInput);

        if (command.ImportOnlyTopRows) {
            args.Add(new ("$top", countValue.ToString()));

            // On Microsoft Graph the top-rows flag stops page following after the first page.
            // Other services keep following nextLink, and topRows is passed to the reader as the
            // row limit.
            if (ODataMetadataHelper.IsMicrosoftGraphFromMetadata(doc)) {
                var topRowsFlag = new TopRowsFlag();
                topRowsFlag.SetPreferTopRows(true);
                filterArgs.SetFilteringProperty(topRowsFlag);
            }
        }

        QueryArgs.BuildQueryString(urlBuilder, args.ToArray());

        // A relative query: the page selector adds ServiceBaseUri and "/" before it for the first
        // request.
        var endpointQueryArgs = QueryArgs.RawQuery(urlBuilder.ToString());

        int? topRows = command.ImportOnlyTopRows ? countValue : null;

        return await _fieldReader.GetFieldsAsync(endpointQueryArgs, filterArgs, topRows, token).ConfigureAwait(false);
    }

    /// <summary>
    /// Releases only the HttpClient. Because the field is set to null, a second call does nothing.
    /// </summary>
    public void Dispose()
    {
        _httpClient?.Dispose();
        _httpClient = null;
    }

    // =========================
    // Helpers
    // =========================

    static string ResolveEntityPath(XDocument doc, string entityName)
    {
        // Blank names, and names that match no EntitySet case-insensitively, come back unchanged.
        // So does a set with no matching child element or with a blank attribute value.
        if (string.IsNullOrWhiteSpace(entityName))
            return entityName;

        var entitySet = doc.Descendants().FirstOrDefault(x => x.Name.LocalName == "EntitySet" && string.Equals((string)x.Attribute("Name"), entityName, StringComparison.OrdinalIgnoreCase));
        if (entitySet == null)
            return entityName;

        var resolved = entitySet.Elements()
            .FirstOrDefault(e => e.Name.LocalName == StringResolver.Lookup(-1523432603) && string.Equals((string)e.Attribute(StringResolver.Lookup(-1523432622)), StringResolver.Lookup(-1523432631), StringComparison.Ordinal))
            ?.Attribute(StringResolver.Lookup(-1523433023))?.Value;

        if (string.IsNullOrWhiteSpace(resolved))
            return entityName;

        return resolved;
    }

    /// <summary>
    /// Flattens an element recursively. For example, prefix "A" with &lt;A
    /// x="1"&gt;&lt;B&gt;t&lt;/B&gt;&lt;/A&gt; gives "A.x"="1" and "A.B"="t". Text is stored only
    /// for elements that have no children.
    /// </summary>
    static void AddXml(XElement el, Dictionary<string, string> dict, string prefix)
    {
        foreach (var attr in el.Attributes()) {
            var key = $"{prefix}.{attr.Name.LocalName}";
            dict[key] = attr.Value;
        }
        if (!el.HasElements && !string.IsNullOrWhiteSpace(el.Value)) {
            dict[prefix] = el.Value;
        }
        foreach (var e in el.Elements()) {
            var newPrefix = $"{prefix}.{e.Name.LocalName}";
            AddXml(e, dict, newPrefix);
        }
    }

    /// <summary>
    /// Walks from the type up its BaseType chain, and the first type that declares an
    /// InlineNavigationPropertyNames container wins. Its distinct, non-blank PropertyName names are
    /// returned; if no type declares one, an empty array is returned.
    /// </summary>
    static IReadOnlyList<string> GetInlineNavigationPropertyNames(XDocument doc, XElement typeElement)
    {
        var current = typeElement;
        while (current != null) {
            var container = current.Elements().FirstOrDefault(e => e.Name.LocalName == "InlineNavigationPropertyNames");
            if (container != null) {
                return container.Elements()
                    .Where(e => e.Name.LocalName == "PropertyName")
                    .Select(e => (string)e.Attribute("Name"))
                    .Where(n => !string.IsNullOrWhiteSpace(n))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToArray();
            }

            var baseAttr = (string)current.Attribute("BaseType");
            if (string.IsNullOrWhiteSpace(baseAttr))
                break;

            var baseShort = ODataMetadataHelper.ToShortTypeName(baseAttr);
            current = ODataMetadataHelper.FindType(doc, baseShort);
        }

        return Array.Empty<string>();
    }

    /// <summary>
    /// Mutable marker stored in the filter args by ImportEntity and read by the page-following
    /// predicate to stop after the first page.
    /// </summary>
    sealed class TopRowsFlag
    {
        bool _preferTopRows;

        public bool IsPreferTopRows() => _preferTopRows;

        public void SetPreferTopRows(bool value) => _preferTopRows = value;
    }
}
