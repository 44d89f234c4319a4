/*
 * Reads metadata and rows from a Dataverse Web API endpoint and turns them into `Field` arrays or
 * plain name lists. The constructor builds one authenticated request service, then a query
 * executor on top of it that resolves each page's URL and follows `@odata.nextLink`, and three row
 * readers over that executor that map each page's `value` array. `ImportEntity` makes the most
 * calls: it resolves the entity set name, loads the attribute metadata, builds the
 * `$filter`/`$select`/`$top` query, reads the rows through the dynamic reader, and labels the
 * columns with display names. Dispose releases the owned `HttpClient`.
 */
using Microsoft.IdentityModel.Tokens;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common.Azure;
using Morph.DataDrivers.Common.Converters;
using Morph.DataDrivers.Integrators;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.MicrosoftDataverse;

public sealed class MicrosoftDataverseDriver : IDisposable
{
    #region Private

    /// <summary>
    /// Owned by this driver and handed to the request service; `Dispose` disposes it and clears the
    /// field.
    /// </summary>
    private HttpClient _httpClient = new();
    private readonly QueryExecutor _queryExecutor;
    private readonly IntegratorRequestService _requestService;
    private readonly FieldReader _entityReader;
    private readonly FieldReader _entitiesReader;
    private readonly FieldReader _attributesReader;

    #endregion

    #region Props

    public readonly string ServiceBaseUri;

    public MicrosoftDataverseDriver(MicrosoftDataverseDataConnector microsoftDataverseDataConnector)
    {
        // The explicit cast throws `InvalidCastException` if `BuildFrom` returns any other
        // authenticator type.
        var authenticator = (AzureInteractiveAuthenticator)MicrosoftDataverseAuthenticator.BuildFrom(microsoftDataverseDataConnector);
        ServiceBaseUri = microsoftDataverseDataConnector.Url;
        // Every request goes through this service: at most 4 run at once, the connector's throttle
        // value paces them, and failures are retried up to 3 times under the RFC 2616 strategy.
        _requestService = IntegratorRequestService
            .ForClient(_httpClient)
            .ConfigureAuth(b => b.UseAzureAuthenticator(authenticator))
            .LimitConcurrency(4)
            .WithThrottle(microsoftDataverseDataConnector.Throttle.Value)
            .UsingRfc2616RetryStrategy(3)
            .WithErrorService(new MicrosoftDataverseErrorService());
        // A page URL is the stored `Next` argument taken verbatim when present; otherwise it is
        // `{ServiceBaseUri}/v9.2/{raw query}`. When a response carries `@odata.nextLink`, that
        // link is written into `Next`, so the following page is requested from it and paging
        // continues until a page has no link.
        _queryExecutor = QueryExecutor
            .Create(_requestService)
            .OffsetWith((IntegratorContext a) => a.QueryArgs.Contains(Common.Uri.QueryArg.Next) ? a.QueryArgs[Common.Uri.QueryArg.Next] : $@"{ServiceBaseUri}/{ServiceVersion}/{a.QueryArgs[Common.Uri.QueryArg.RawQuery]}")
            .NextReferenceCheckedWith((IntegratorContext _, JToken b) => b.Value<string>(@"@odata.nextLink") != null, (IntegratorContext a, JToken b) => a.QueryArgs[Common.Uri.QueryArg.Next] = b.Value<string>(@"@odata.nextLink"));
        // All three readers share the executor and its paging; only the row mapping differs.
        _entityReader = FieldReader.Create(_queryExecutor).MapRows(@"value", ConfigureEntityData);
        _entitiesReader = FieldReader.Create(_queryExecutor).MapRows(@"value", ConfigureEntityMap);
        _attributesReader = FieldReader.Create(_queryExecutor).MapRows(@"value", ConfigureAttributeMap);
    }

    /// <summary>
    /// Registers a wildcard handler that derives columns from each row's JSON. The column name is
    /// the token's parent property name, or its path if that is blank. Tokens whose name is still
    /// blank, or is not in the filter arguments, produce nothing.
    /// </summary>
    private void ConfigureEntityData(ColumnRegistry registry)
    {
        registry.Handle(@"*", new JsonMappingBuilder.TokenHandler(async (ColumnScope context, JsonMappingBuilder.MappingRule _, JToken node) =>
        {
            var name = (node?.Parent as JProperty)?.Name;
            // Set before any early return, so the mode applies even when this token is skipped.
            context.SetPaddingMode(ColumnScope.PaddingMode.AlignToLongest);
            if (string.IsNullOrWhiteSpace(name))
            {
                name = node?.Path;
            }
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }
            if (!context.GetFilterArgs().Contains(name))
            {
                return;
            }

            // A non-object token with children is flattened, each child object going into columns
            // prefixed with the property name. The property's own name is then flagged.
            var children = node.SelectTokens(@"*").ToArray();
            if (node is not JObject && ArrayHelpers.HasItems(children))
            {
                foreach (var child in children.OfType<JObject>())
                {
                    await ExtractValuesAsync(context, name, child);
                }
                context.SetColumnFlag(name, true);
                return;
            }

            if (node is JArray array)
            {
                // Only object items are flattened under the array's name; scalar items in the
                // array are dropped.
                var items = array.SelectTokens(@"[*]").ToArray();
                foreach (var item in items.OfType<JObject>())
                {
                    await ExtractValuesAsync(context, name, item);
                }
                return;
            }

            if (node is JObject @object)
            {
                // If the schema already knows this name as a column, the object is stored whole as
                // JSON text instead of being split into sub-columns.
                if (context.GetSchema().ContainsColumn(name))
                {
                    context.GetOrAddColumn(name, false).Add(@object.ToString());
                    return;
                }
                await ExtractValuesAsync(context, name, @object);
                return;
            }

            // Scalars end here: one column named after the property, filled through `Converter`.
            var dynamicProtoColumn = context.GetOrAddColumn(name, false);
            Converter(node, name, dynamicProtoColumn);
        }));
    }

    /// <summary>
    /// Maps output column names to JSON paths within each `EntityDefinitions` row.
    /// </summary>
    private static void ConfigureEntityMap(ColumnRegistry registry)
    {
        registry
            .Map(@"Logical name", @"LogicalName")
            .Map(@"Schema name", @"SchemaName")
            .Map(@"Collection name", @"LogicalCollectionName")
            .Map(@"Object type code", @"ObjectTypeCode")
            .Map(@"Is managed", @"IsManaged");
    }

    /// <summary>
    /// Dotted paths reach nested values, so "Type name" comes from `AttributeTypeName.Value` and
    /// "Description" from the user-localized label.
    /// </summary>
    private static void ConfigureAttributeMap(ColumnRegistry registry)
    {
        registry
            .Map(@"Logical name", @"LogicalName")
            .Map(@"Type name", @"AttributeTypeName.Value")
            .Map(@"Required level", @"RequiredLevel.Value")
            .Map(@"Metadata id", @"MetadataId")
            .Map(@"Description", @"Description.UserLocalizedLabel.Label")
            .Map(@"Is managed", @"IsManaged");
    }

    #endregion

    #region Lib

    /// <summary>
    /// Inserted between the base URI and the query in every URL this driver builds.
    /// </summary>
    public string ServiceVersion => @"v9.2";

    private static void Converter(JToken jtoken, string path, DynamicProtoColumn dynamicProtoColumn)
    {
        // Adds the scalar to the column, then applies a type hint from the same value.
        var jValue = jtoken.Value<JValue>();
        JsonValueConverter.AddJValue(dynamicProtoColumn, jValue, false);
        JsonMappingBuilder.ApplyTypeHint(jValue, dynamicProtoColumn);
    }

    /// <summary>
    /// Doubles single quotes for an OData string literal, so O'Neil becomes O''Neil; null stays
    /// null.
    /// </summary>
    private static string EscapeLiteral(string value) => value?.Replace(@"'", @"''");

    /// <summary>
    /// Recursively flattens an object into backslash-joined column paths. For example, entity path
    /// `owner` with `{ "name": "A", "address": { "city": "B" } }` yields `owner\name` and
    /// `owner\address\city`. Array-valued properties are skipped, and the flag is set on every path
    /// visited, including intermediate ones.
    /// </summary>
    private async Task ExtractValuesAsync(ColumnScope context, string entityPath, JObject objectNode)
    {
        context.SetColumnFlag(entityPath, true);
        foreach (var prop in objectNode.Properties())
        {
            if (prop.Value is JObject @object)
            {
                await ExtractValuesAsync(context, entityPath + @"\" + prop.Name, @object);
                continue;
            }
            if (prop.Value is JValue jValue)
            {
                var actualPath = entityPath + @"\" + prop.Name;
                var dynamicProtoColumn = context.GetOrAddColumn(actualPath, false);
                Converter(jValue, actualPath, dynamicProtoColumn);
            }
        }
    }

    public async Task<Field[]> ImportEntities(ImportMicrosoftDataverseCommandEntities importMicrosoftDataverseAction, CancellationToken token)
    {
        return await _entitiesReader.GetFieldsAsync(QueryArgs.RawQuery(@"EntityDefinitions"), FilterArgs.None, token).ConfigureAwait(false);
    }

    public async Task<List<string>> ImportEntities(CancellationToken token)
    {
        // Collects `LogicalName` from the `value` items of every page the executor returned.
        var jTokens = await _queryExecutor.GetTokensAsync(QueryArgs.RawQuery(@"EntityDefinitions"), RequestBodyFactory.Get, FilterArgs.None, token);
        return jTokens
                .SelectMany(x => x.SelectTokens(@"value[*].LogicalName"))
                .ToArray()
                .Values<string>()
                .ToList();
    }

    /// <summary>
    /// Builds and runs the row query for one entity, then labels the result columns with their
    /// display names.
    /// </summary>
    public async Task<Field[]> ImportEntity(ImportMicrosoftDataverseCommandEntity importMicrosoftDataverseAction, CancellationToken token)
    {
        var entityName = importMicrosoftDataverseAction.EntityName.GetTextValue(importMicrosoftDataverseAction.Action.Module.Parameters, importMicrosoftDataverseAction.Action.FirstInput, false);
        // Rows are addressed by the entity set name, not the logical name, so the row query starts
        // from it.
        var entitySetName = await FetchEntityNameAsync(entityName, token);
        var attributesFilter = new List<(string parameter, string predicate)>();
        var trxContent = new StringBuilder(entitySetName);

        // The attribute metadata request is narrowed to the selected columns with an OR of
        // `LogicalName` matches when selected-columns mode is on.
        var url = new StringBuilder($"EntityDefinitions(LogicalName='{EscapeLiteral(entityName)}')/Attributes");
        var treeParams = new List<(string parameter, string predicate)>();
        if (importMicrosoftDataverseAction.ImportSelectedColumns)
        {
            var attrs = importMicrosoftDataverseAction.AttributeCollections;
            if (!attrs.IsListNullOrEmpty())
            {
                treeParams.Add((parameter: @"$filter", predicate: string.Join(@" or ", attrs.Select(x => @"LogicalName eq '" + EscapeLiteral(x) + @"'"))));
            }
        }
        QueryArgs.BuildQueryString(url, treeParams.ToArray());

        var response = await _queryExecutor.GetTokensAsync(QueryArgs.RawQuery(url.ToString()), RequestBodyFactory.Get, FilterArgs.None, token);
        var attributes = response.SelectMany(x => x.SelectTokens(@"value[*]"));

        // Indexes attribute metadata by logical name. Entries without `LogicalName` are dropped,
        // and a repeated name makes `ToDictionary` throw. A missing display label becomes an empty
        // string, and `ImportDataType` holds the `MetadataId`.
        var columns = attributes
            .Select(x => new
            {
                OriginalName = x["LogicalName"]?.ToString(),
                DisplayName = x["DisplayName"]?["UserLocalizedLabel"]?["Label"]?.ToString() ?? string.Empty,
                DataType = x["AttributeType"]?.ToString(),
                ImportDataType = x["MetadataId"]?.ToString()
            })
            .Where(x => x.OriginalName != null)
            .ToDictionary(x => x.OriginalName!, x => x);

        var odataFilters = importMicrosoftDataverseAction.ODataFilters;
        if (!odataFilters.IsListNullOrEmpty())
        {
            var filters = string.Empty;
            foreach (var filter in odataFilters)
            {
                var type = ODataColumnType.Unknown;
                // A filter on a field absent from the attribute metadata keeps the `Unknown` type.
                if (columns.TryGetValue(filter.SelectedField, out var column))
                {
                    type = DataverseTypeMapper.ToODataType(column.DataType!, column.ImportDataType!);
                }

                // Each part begins with its own link ("and" or "or"; none for the first filter), so
                // the parts are joined by a space alone.
                filters += $"{filter.GetQueryPart(importMicrosoftDataverseAction.Action, type, true)} ";
            }
            // `Trim` removes the trailing space left by the last part.
            attributesFilter.Add((parameter: @"$filter", predicate: filters.Trim()));
        }

        // When this mode is on, `$select` lists the same attribute names that narrowed the
        // metadata request.
        if (importMicrosoftDataverseAction.ImportSelectedColumns)
        {
            var attrs = importMicrosoftDataverseAction.AttributeCollections;
            if (!attrs.IsListNullOrEmpty())
            {
                // 1. Wybrane kolumny (Select)
                attributesFilter.Add((parameter: @"$select", predicate: string.Join(@",", attrs)));
            }
        }
        if (importMicrosoftDataverseAction.ImportOnlyTopRows)
        {
            // Resolved against the module parameters and the action's first input, so it may be a
            // parameter rather than a literal.
            var topCount = importMicrosoftDataverseAction.TopRowsCount.GetIntValue(importMicrosoftDataverseAction.Action.Module.Parameters, importMicrosoftDataverseAction.Action.FirstInput);
            attributesFilter.Add((parameter: @"$top", predicate: topCount.ToString()));
        }

        // Appends the collected parameters to the entity set name, giving the raw query that the
        // executor prefixes with the base URI and version.
        QueryArgs.BuildQueryString(trxContent, attributesFilter.ToArray());

        var result = await _entityReader.GetFieldsAsync(QueryArgs.RawQuery(trxContent.ToString()), FilterArgs.None, token).ConfigureAwait(false);

        // Columns are matched to metadata by original name; unmatched columns keep their note
        // unchanged.
        foreach (var f in result)
        {
            if (columns.TryGetValue(f.MetaColumn.OriginalName, out var matchingColumn))
            {
                f.MetaColumn.Note = matchingColumn.DisplayName;
            }
        }

        return result;
    }

    /// <summary>
    /// Looks up the entity set name with `$select=EntitySetName`. If the response lacks the
    /// property, null is returned despite the `!`.
    /// </summary>
    private async Task<string> FetchEntityNameAsync(string entityName, CancellationToken token)
    {
        var odataParams = new List<(string parameter, string predicate)>
            {
                (parameter: "$select", predicate: "EntitySetName")
            };

        var url = new StringBuilder($"EntityDefinitions(LogicalName='{EscapeLiteral(entityName)}')");

        QueryArgs.BuildQueryString(url, odataParams.ToArray());

        // Sent through the request service directly rather than the executor, so this is a single
        // GET with no page following.
        var response = await _requestService.GetRequest($@"{ServiceBaseUri}/{ServiceVersion}/{url}").ExecuteGetJToken(token);

        var entitySetName = response["EntitySetName"]?.ToString();
        return entitySetName!;
    }


    public async Task<Field[]> ImportEntityAttributes(ImportMicrosoftDataverseCommandEntityAttributes importMicrosoftDataverseAction, CancellationToken token)
    {
        // A null `EntityName` escapes to null, and the interpolation then produces
        // `LogicalName=''`.
        return await _attributesReader.GetFieldsAsync(QueryArgs.RawQuery($@"EntityDefinitions(LogicalName='{EscapeLiteral(importMicrosoftDataverseAction.EntityName?.ToString())}')/Attributes"), FilterArgs.None, token).ConfigureAwait(false);
    }

    public async Task<List<string>> ImportEntityAttributes(string entityName, CancellationToken token)
    {
        var jTokens = await _queryExecutor
            .GetTokensAsync(QueryArgs.RawQuery(@"EntityDefinitions(LogicalName='" + EscapeLiteral(entityName) + @"')/Attributes"), RequestBodyFactory.Get, FilterArgs.None, token);
        // Attributes whose type name is `VirtualType` are left out of the returned names.
        return jTokens
                .SelectMany(x => x.SelectTokens(@"value[*]")
                    .Where(a => a.SelectToken(@"AttributeTypeName.Value")?.ToString() != @"VirtualType")
                    .Select(a => a.SelectToken(@"LogicalName")))
                .ToArray()
                .Values<string>()
                .ToList();
    }


    /// <summary>
    /// Requests the service root under the version segment. Only `ApiException` is turned into a
    /// generic exception with a permissions message, and the original is not kept as its inner
    /// exception; other exceptions propagate unchanged.
    /// </summary>
    public async Task TestConnectionAsync(CancellationToken token)
    {
        try
        {
            var url = $@"{ServiceBaseUri}/{ServiceVersion}/";
            var _ = await _requestService.GetRequest(url).ExecuteGetJToken(token);
        }
        catch (ApiException)
        {
            throw new Exception("Missing permission to EntityDefinitions - check connector read rights");
        }
    }

    #endregion

    #region IDisposable Methods

    public void Dispose()
    {
        // Clearing the field after disposing makes a repeated `Dispose` do nothing.
        _httpClient?.Dispose();
        _httpClient = null!;
    }
    #endregion
}
