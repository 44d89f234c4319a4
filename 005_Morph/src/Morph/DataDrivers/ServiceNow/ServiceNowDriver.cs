using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common.Converters;
using Morph.DataDrivers.Common.ProtoDataset;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.ServiceNow.Dto;
using Morph.DataServices;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.ServiceNow
{
    /// <summary>
    /// Driver for working with ServiceNow tables
    /// </summary>
    public class ServiceNowDriver : IDisposable
    {
        /// <summary>
        /// Largest page requested from the ServiceNow table API
        /// </summary>
        private const int MaxPageSize = 1000;

        /// <summary>
        /// Number of records submitted to ServiceNow per request
        /// </summary>
        private const int BatchSize = 50;

        /// <summary>System-managed fields that are reported as read-only and cannot be written</summary>
        private static readonly HashSet<string> SystemManagedFields = new(StringComparer.OrdinalIgnoreCase)
        {
            "sys_class_name",
            "sys_created_by",
            "sys_created_on",
            "sys_mod_count",
            "sys_updated_by",
            "sys_updated_on"
        };
        
        /// <summary>
        /// ServiceNow's data connector
        /// </summary>
        private readonly ServiceNowDataConnector _connector;
        
        /// <summary>
        /// Client instance of the connection
        /// </summary>
        private HttpClient? _client;
        
        /// <summary>
        /// ServiceNow's API service
        /// </summary>
        private readonly IntegratorRequestService _api;
        
        /// <summary>
        /// ServiceNow's API Base URL
        /// </summary>
        private readonly string _baseUrl;
        
        /// <summary>
        /// Field reader for pulling table records page by page
        /// </summary>
        private readonly FieldReader _recordPuller;
        
        /// <summary>
        /// Service Now table metadata fetch service
        /// </summary>
        private readonly ServiceNowTableService _schemaProvider;

        /// <summary>
        /// Service Now record submission client (updates and deletions)
        /// </summary>
        private readonly ServiceNowExportClient _exportClient;

        /// <summary>
        /// Creates an instance of the driver
        /// </summary>
        /// <param name="connector">Authentication connector for ServiceNow</param>
        public ServiceNowDriver(ServiceNowDataConnector connector)
        {
            _connector = connector;
            // The driver owns this client and disposes it in Dispose.
            _client = new HttpClient();
            _baseUrl = new Uri(FormatUrl()).AbsoluteUri;

            // A 429 response is always retryable. Returning null leaves every other status to the
            // default retry heuristics.
            _api = IntegratorRequestService.ForClient(_client)
                .ConfigureAuth(ConfigureServiceNowAuth)
                .WithThrottle(_connector.Throttle!.Value)
                .WithCustomCanRetryHeuristics(
                    (a, _) => { return a.Code == 429 ? true : null; }, 
                    false
                )
                .UsingFallbackRetryStrategy(2000, 1000, 3)
                .WithErrorService(new ServiceNowErrorService());

            _schemaProvider = new ServiceNowTableService(_api, BuildRelativeUrl);
            _exportClient = new ServiceNowExportClient(_api, BuildRelativeUrl);
            
            // This is our body parser, equip it with a JSON-specific logic
            var executor = QueryExecutor.Create(_api)
                .WithCustomUrl(ComposeNextUrl)
                .WithPageParsingLogic((context, parser) =>
                {
                    // The filter on the context carries the paging state between pages. Without it
                    // no page URL can be built, so its absence is treated as a hard failure, not
                    // as an empty import.
                    var f = context.FilterArgs.GetFilteringProperty<ServiceNowImportFilter>()
                            ?? throw new InvalidOperationException("ServiceNowImportFilter is required.");

                    // Never drive if there's nothing left to fetch.
                    if (parser.SelectToken(StringResolver.Lookup(-1523462114)) is not JArray { Count: > 0 })
                        return false;
                    
                    // If we are capping the import at N rows, stop as soon as
                    // the budget is spent. Covers both future-page follows
                    // and the first page when N < default page size.
                    return !f.RemainingRows.HasValue || f.RemainingRows.Value > 0;
                },
                // We are passing forward the original filter parameters to track the count of remaining rows, so the next page knows how many rows is left to fetch
                (context, parser) =>
                {
                    var f = context.FilterArgs.GetFilteringProperty<ServiceNowImportFilter>()
                            ?? throw new InvalidOperationException("ServiceNowImportFilter is required.");

                    // The offset advances by the page size that was just requested, before the
                    // page size is shrunk below. Skipping rows by a smaller value would re-read
                    // records, and skipping by a larger one would miss them.
                    f.Offset += f.PageSize;

                    // Without a row cap only the offset moves, and paging ends when a page comes
                    // back empty.
                    if (f.RemainingRows.HasValue)
                    {
                        var arr = (JArray)parser.SelectToken(StringResolver.Lookup(-1523462114))!;
                        // A page may hold fewer rows than were asked for, so the budget drops by
                        // the rows actually received. The clamp at zero keeps the count from going
                        // negative if a page returns more rows than remain. Example: a cap of 2500
                        // gives pages of 1000, 1000 and 500, after which RemainingRows is 0 and
                        // the continuation check stops the paging.
                        f.RemainingRows = Math.Max(0, f.RemainingRows.Value - arr.Count);
                        // The next page never asks for more than the remaining budget or the API
                        // maximum. With 1500 rows left it asks for 1000, and with 500 left it asks
                        // for 500.
                        f.PageSize = Math.Min(MaxPageSize, f.RemainingRows.Value);
                    }
                });

            _recordPuller = FieldReader.Create(executor)
                .WithMapping(StringResolver.Lookup(-1523462862), registry =>
                    registry.AddHandler(StringResolver.Lookup(-1523437055), MapFieldToken));
        }
        
        /// <summary>
        /// Format the URI corresponding to the ServiceNow instance's url
        /// </summary>
        /// <returns>Formatted Url</returns>
        private string FormatUrl()
        {
            // A trailing slash is trimmed from the instance URL so the path gets no double slash.
            // The base then ends with '/', which makes relative paths resolve under it.
            return _connector.InstanceUrl.TrimEnd('/') + "/api/now/v2/";
        }
        
        /// <summary>
        /// Adds re-requestable query arguments onto the request
        /// </summary>
        /// <param name="relativeUrl">Relative url without query arguments</param>
        /// <param name="queryPart">Query part for the request</param>
        /// <returns>Absolute url with the query arguments appended</returns>
        private string BuildRelativeUrl(string relativeUrl, IEnumerable<(string Name, string Value)> queryPart)
        {
            // Standard Uri resolution applies here. A relative path that starts with '/' would
            // replace the whole base path instead of being appended to it.
            var fullUrl = new StringBuilder(
                new Uri(new Uri(_baseUrl), relativeUrl).ToString()
            );

            QueryArgs.BuildQueryString(fullUrl, queryPart.ToArray());
            return fullUrl.ToString();
        }

        /// <summary>
        /// Builds the url of a table records page from the paging state of the import filter
        /// </summary>
        /// <param name="tableName">Name of the table to read</param>
        /// <param name="filter">Import filter holding the paging state, columns and encoded query</param>
        /// <returns>Url of the requested page</returns>
        private string BuildTableUrl(string tableName, ServiceNowImportFilter filter)
        {
            var paginationArgs = new List<(string Name, string Value)>()
            {
                (StringResolver.Lookup(-1523462675), filter.PageSize.ToString()),
                (StringResolver.Lookup(-1523463019), filter.Offset.ToString()),
                (StringResolver.Lookup(-1523461967), StringResolver.Lookup(-1523463042)),
                ("sysparm_exclude_reference_link", "true"),
                ("sysparm_suppress_pagination_header", "true")
            };
            // An empty or null column list leaves out the field selection, so all fields are
            // returned.
            if (filter.Columns is { Count: > 0 })
                paginationArgs.Add(("sysparm_fields", string.Join(StringResolver.Lookup(-1523344578), filter.Columns)));
            // A blank encoded query is left out rather than sent as an empty parameter.
            if (!string.IsNullOrWhiteSpace(filter.EncodedQuery))
                paginationArgs.Add((StringResolver.Lookup(-1523463073), filter.EncodedQuery));

            // The table name is escaped, so characters in it cannot change the path or the query.
            var relBase = StringResolver.Lookup(-1523461264) + Uri.EscapeDataString(tableName);
            return BuildRelativeUrl(relBase, paginationArgs);
        }

        /// <summary>
        /// Checks whether a read-only field is also protected against writes
        /// </summary>
        private static bool IsWriteProtected(ServiceNowTableDescriptor.FieldDescriptor? field)
        {
            // A field that is not marked read-only is never write-protected, whatever its
            // ReadOnlyOption says.
            if (field == null || !field.IsReadOnly)
                return false;

            return string.Equals(field.ReadOnlyOption, StringResolver.Lookup(-1523463093), StringComparison.OrdinalIgnoreCase)
                   || string.Equals(field.ReadOnlyOption, StringResolver.Lookup(-1523463126), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Maps a single field token of a record into its column, using the table metadata to pick the value
        /// </summary>
        private static Task MapFieldToken(ColumnScope scope, JsonMappingBuilder.MappingRule rule, JToken token)
        {
            ServiceNowTableDescriptor.FieldDescriptor? descriptor = null;
            // The field name comes from the enclosing JSON property. The token path is only a
            // fallback when the token has no property parent.
            var fieldName = (token?.Parent as JProperty)?.Name;
            if (string.IsNullOrWhiteSpace(fieldName))
                fieldName = token?.Path;
            if (string.IsNullOrWhiteSpace(fieldName))
                return Task.CompletedTask;
            // One specific field name is skipped and never becomes a column.
            if (string.Equals(fieldName, StringResolver.Lookup(-1523463147), StringComparison.OrdinalIgnoreCase))
                return Task.CompletedTask;

            // The column is created even when the value turns out null below, so an all-null field
            // still appears.
            var column = scope.GetOrAddColumn(fieldName, false);
            scope.GetFilterArgs().GetFilteringProperty<ServiceNowTableDescriptor>()?.KnownFields.TryGetValue(fieldName, out descriptor);

            // Object tokens carry a value and a display form. Choice fields prefer the display
            // text, and all other fields use the raw value.
            if (token is JObject obj)
            {
                var valueToken = obj[StringResolver.Lookup(-1523410867)];
                var displayToken = obj[StringResolver.Lookup(-1523463164)];
                if (descriptor?.IsChoice == true)
                {
                    AddFieldValue(displayToken ?? valueToken, descriptor, column);
                    return Task.CompletedTask;
                }
                AddFieldValue(valueToken, descriptor, column);
                return Task.CompletedTask;
            }

            // Plain tokens, for example when display values are not requested, are used directly.
            AddFieldValue(token, descriptor, column);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Adds a field value to the column, converting it according to the field type
        /// </summary>
        private static void AddFieldValue(JToken? token, ServiceNowTableDescriptor.FieldDescriptor? descriptor, DynamicProtoColumn column)
        {
            var value = token != null ? token.Value<JValue>() : null;
            // A missing or null value adds nothing to the column.
            if (value is null)
                return;

            if (descriptor?.IsChoice == true)
            {
                // Choice values are always stored as text, even when they look numeric.
                JsonValueConverter.AddJValue(column, new JValue(value.Value?.ToString()), false);
                return;
            }

            // When the typed parse fails or the type is unknown, the raw JSON value is added, and
            // the type hint is inferred from it.
            if (TryAddTypedValue(value, descriptor?.FieldType ?? ServiceNowTableDescriptor.FieldType.Unknown, column))
                return;

            JsonValueConverter.AddJValue(column, value, false);
            JsonMappingBuilder.ApplyTypeHint(value, column);
        }

        /// <summary>
        /// Parses the textual value according to the ServiceNow field type and adds it to the column
        /// </summary>
        /// <returns>True when the value was parsed and added</returns>
        private static bool TryAddTypedValue(JValue value, ServiceNowTableDescriptor.FieldType fieldType, DynamicProtoColumn column)
        {
            var text = value.Value?.ToString();
            // An empty string is not typed. It falls through to the raw path, so the cell keeps
            // the empty text.
            if (string.IsNullOrEmpty(text))
                return false;

            switch (fieldType)
            {
                case ServiceNowTableDescriptor.FieldType.SnBoolean:
                    if (!bool.TryParse(text, out var boolValue))
                        return false;
                    AddConvertedValue(column, new JValue(boolValue));
                    return true;

                case ServiceNowTableDescriptor.FieldType.SnInteger:
                case ServiceNowTableDescriptor.FieldType.SnLongInt:
                    // Invariant culture is used so that parsing does not depend on the host's
                    // locale.
                    if (!long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var longValue))
                        return false;
                    AddConvertedValue(column, new JValue(longValue));
                    return true;

                case ServiceNowTableDescriptor.FieldType.SnDecimal:
                case ServiceNowTableDescriptor.FieldType.SnFloat:
                case ServiceNowTableDescriptor.FieldType.SnNumeric:
                case ServiceNowTableDescriptor.FieldType.SnCurrency:
                case ServiceNowTableDescriptor.FieldType.SnPrice:
                    // NumberStyles.Number accepts thousands separators and a sign, but not
                    // currency symbols.
                    if (!decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var decimalValue))
                        return false;
                    AddConvertedValue(column, new JValue(decimalValue));
                    return true;

                case ServiceNowTableDescriptor.FieldType.SnGlideDate:
                case ServiceNowTableDescriptor.FieldType.SnDate:
                    if (!DateTime.TryParseExact(text, StringResolver.Lookup(-1523329056), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                        return false;
                    // Date-only fields are read into DateTime with a midnight time and carry a
                    // Date type hint.
                    ProtoColumnExtensions.AddDateTime(column, date);
                    column.SetTypeHint(DynamicProtoColumn.MappingTypeHint.Date);
                    return true;

                case ServiceNowTableDescriptor.FieldType.SnGlideDateTime:
                case ServiceNowTableDescriptor.FieldType.SnDateTime:
                    if (!DateTime.TryParseExact(text, StringResolver.Lookup(-1523335593), CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTime))
                        return false;
                    ProtoColumnExtensions.AddDateTime(column, dateTime);
                    column.SetTypeHint(DynamicProtoColumn.MappingTypeHint.Date);
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Adds an already converted value to the column and applies its type hint
        /// </summary>
        private static void AddConvertedValue(DynamicProtoColumn column, JValue value)
        {
            JsonValueConverter.AddJValue(column, value, false);
            JsonMappingBuilder.ApplyTypeHint(value, column);
        }
        
        /// <summary>
        /// Builds the encoded query part for the ServiceNow import request from the filter arguments,
        /// translating the custom filter arguments into their encoded query equivalent and
        /// transforming/enriching the filters as necessary. 
        /// </summary>
        /// <param name="table">The table descriptor the filters refer to</param>
        /// <param name="action">The action to build the query from</param>
        /// <param name="token">Cancellation token</param>
        private async Task<string> GetFilterArguments(
            ServiceNowTableDescriptor table, 
            ImportServiceNowCommandTable action, 
            CancellationToken token)
        {
            // No filter arguments, return empty string so we don't add any encoded query part
            if (Microsoft.IdentityModel.Tokens.CollectionUtilities.IsNullOrEmpty(action.ServiceNowFilters))
                return string.Empty;
            
            // Enrich/sanitize filters
            var filters = new List<ServiceNowFilter>();
            var choiceFilters = new List<ServiceNowFilter>();
            foreach(var filter in action.ServiceNowFilters!)
            {
                token.ThrowIfCancellationRequested();
                
                // Each filter is cloned, so resolving names and values below does not change the
                // filters stored on the action.
                var f = filter.Clone();
                filters.Add(f);
                
                if (f.FilterType == ServiceNowFilterType.ColumnFilter)
                {
                    // Column names are resolved against the table. An unknown column fails the
                    // whole import before any request is sent.
                    if (!ServiceNowTableService.TryResolveColumn(f.SelectedField, table, 
                            ExportDbColumnMappingMode.ColumnByName, out var resolved, out var errorMsg))
                        throw new InvalidOperationException(errorMsg);
                    f.SelectedField = resolved;
                    // Empty and not-empty checks carry no comparison value, so they need no choice
                    // translation.
                    if (f.Condition is not ServiceNowFilterComparisonOperator.IsEmpty 
                        and not ServiceNowFilterComparisonOperator.IsNotEmpty
                        && table.TryGetFieldByName(resolved!, out var col) && col.IsChoice)
                        choiceFilters.Add(f);
                }
            }
            
            // Ask SN about the select fields (that are choice fields)
            Dictionary<string, ServiceNowTableService.FieldResolution> tableChoices =
                await _schemaProvider.GetFieldMetadataAsync(table,
                    choiceFilters.Select(a => a.SelectedField), token).ConfigureAwait(false);
            
            // Continuing from the case above, there may be a mismatch in the presented values, so we need to switch them to actual ones in the eventual call
            foreach (var cf in choiceFilters)
            {
                token.ThrowIfCancellationRequested();
                
                // A missing comparison value is resolved as an empty string.
                var csv = cf.ComparisonValue.GetTextDateValue(action.Action) ?? string.Empty;
                if (!ServiceNowTableService.TryResolveFieldName(cf.SelectedField, csv, tableChoices,
                        out var resolved, out var error))
                    throw new InvalidOperationException(error);
                // The displayed choice text is replaced by the stored value that the encoded query
                // compares against.
                cf.ComparisonValue = new TypifiedTextDate(resolved!, TypifiedTextDateType.Text);
            }

            var combinedFilter = new StringBuilder();
            // Every filter, including the non-column ones, contributes its part in the original
            // order. The parts are concatenated with no separator added here.
            foreach (var filter in filters)
                combinedFilter.Append(filter.GetQueryPart(action.Action));
            return combinedFilter.ToString();
        }

        /// <summary>
        /// Import a table from ServiceNow as a dataset.
        /// </summary>
        /// <param name="importAction">The import action describing the table, fields, filters and row limit</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>Fields with the table's data</returns>
        public async Task<Field[]> ImportTable(
            ImportServiceNowCommandTable importAction,
            CancellationToken token)
        {
            var tableName = importAction.TableName
                .GetTextValue(importAction.Action.Module.Parameters, importAction.Action.FirstInput, false);
            var schema = await _schemaProvider.LoadTableDescriptorAsync(tableName, token).ConfigureAwait(false);

            // Setting up the field collection
            IEnumerable<string>? fieldRequestCollection = null;
            // When ImportSelectedFields is off, the field list stays null, so all columns are
            // imported.
            if (importAction.ImportSelectedFields) 
                fieldRequestCollection = importAction.FieldsCollection;
            
            // Get the filter arguments formatted for our encoded query
            var filter = await GetFilterArguments(schema, importAction, token).ConfigureAwait(false);
            
            // If we are dealing with top N rows, calculate those
            int? limit = null;
            // When ImportOnlyTopRows is off, the limit stays null, which means no cap.
            if (importAction.ImportOnlyTopRows)
                limit = importAction.TopRowsCount.GetIntValue(importAction.Action.Module.Parameters, importAction.Action.FirstInput);
            
            return await ImportFromTable(schema, fieldRequestCollection, filter, limit, importAction.IncludeRowIdsColumn, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Lists ServiceNow tables at index-level
        /// </summary>
        /// <param name="token">Cancellation token</param>
        /// <returns>List of tables from ServiceNow</returns>
        public Task<List<ServiceNowTableDefinition>> ListTableMetadata(CancellationToken token)
            => _schemaProvider.GetAllTableDefinitionsAsync(token);

        /// <summary>
        /// Retrieves metadata for a ServiceNow table, including its name and available fields.
        /// </summary>
        /// <param name="tableName">The name of the table for which to retrieve metadata.</param>
        /// <param name="token">A cancellation token that can be used to cancel the asynchronous operation.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a <see cref="ServiceNowTableDescriptor"/>
        /// object with metadata about the specified table.</returns>
        public Task<ServiceNowTableDescriptor> DescribeTable(string tableName, CancellationToken token)
            => _schemaProvider.LoadTableDescriptorAsync(tableName, token);

        /// <summary>
        /// Resolves a user-supplied table reference against the live ServiceNow instance.
        /// </summary>
        /// <param name="tableName">Table reference to resolve</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>The table's name</returns>
        public Task<string> ResolveTableNameAsync(string tableName, CancellationToken token)
            => _schemaProvider.ResolveTableNameAsync(tableName, token);

        /// <summary>
        /// Lists the tables of a ServiceNow instance by name
        /// </summary>
        /// <param name="token">Cancellation token</param>
        public Task<List<string>> ListTables(CancellationToken token)
            => _schemaProvider.GetTableNamesAsync(token);

        /// <summary>
        /// Lists the field names for the specified ServiceNow table.
        /// </summary>
        /// <param name="tableName">The name of the ServiceNow table for which to retrieve field names.</param>
        /// <param name="token">A cancellation token that can be used to cancel the asynchronous operation.</param>
        /// <returns>A list containing the field names of the specified table.</returns>
        public Task<List<string>> ListFields(string tableName, CancellationToken token)
            => _schemaProvider.GetFieldNamesAsync(tableName, token);

        /// <summary>
        /// Imports a table from ServiceNow by name.
        /// </summary>
        /// <param name="tableName">The name of the table to import.</param>
        /// <param name="columns">A collection of column names to include in the import. If null, all columns are returned.</param>
        /// <param name="encodedQuery">The encoded query to filter the records with.</param>
        /// <param name="maxRows">The maximum number of rows to import. If null, all available rows are imported.</param>
        /// <param name="importSysId">Specifies whether to include the sys_id column.</param>
        /// <param name="token">A cancellation token that can be used to cancel the operation.</param>
        /// <returns>Fields with the table's data</returns>
        public async Task<Field[]> ImportFromTable(
            string tableName, 
            IEnumerable<string>? columns,
            string? encodedQuery,
            int? maxRows,
            bool importSysId,
            CancellationToken token)
        {
            var schema = await _schemaProvider.LoadTableDescriptorAsync(tableName, token).ConfigureAwait(false);
            return await ImportFromTable(schema, columns, encodedQuery, maxRows, importSysId, token).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Imports a table from ServiceNow as a <see cref="Dataset"/>.
        /// </summary>
        /// <param name="table">The table descriptor that contains the schema for the table to be imported.</param>
        /// <param name="requestColumns">The columns to be imported</param>
        /// <param name="encodedQuery">The query to be executed</param>
        /// <param name="maxRows">The maximum number of rows to be fetched</param>
        /// <param name="importSysId">Whether sys_id should be imported</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>Fields with the table's data</returns>
        private async Task<Field[]?> ImportFromTable(
            ServiceNowTableDescriptor table, 
            IEnumerable<string>? requestColumns,
            string? encodedQuery,
            int? maxRows,
            bool importSysId,
            CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            // A cap of zero or less returns an empty result before any request is made, so no page
            // is ever asked for with a page size of 0.
            if (maxRows is <= 0)
                return Array.Empty<Field>();

            var tableName = table.Name;
            List<string>? requestedNames = null;
            if (requestColumns != null)
            {
                requestedNames = requestColumns
                    .Where(a => !string.IsNullOrWhiteSpace(a))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();
                // Any sys_id the caller supplies is removed first and then put back at the front
                // only when requested. This keeps sys_id to at most one entry, whatever its casing
                // or position in the input.
                requestedNames.RemoveAll(a => string.Equals(a, "sys_id", StringComparison.OrdinalIgnoreCase));
                if (importSysId)
                    requestedNames.Insert(0, "sys_id");
            }

            var filterProperty = FilterArgs.None;
            filterProperty.SetFilteringProperty(table);
            filterProperty.SetFilteringProperty(new ServiceNowImportFilter()
            {
                TableName = tableName,
                Columns = requestedNames,
                EncodedQuery = encodedQuery ?? string.Empty,
                Offset = 0,
                PageSize = Math.Min(MaxPageSize, maxRows ?? MaxPageSize),
                RemainingRows = maxRows
            });

            var queryArgs = QueryArgs.RawQuery(tableName);
            var result = await _recordPuller.GetFieldsAsync(queryArgs, filterProperty, maxRows, token).ConfigureAwait(false);
            // This runs before the label renaming, so sys_id is already removed or placed first
            // when the names are considered.
            result = FilterIdColumnIfRequested(result, importSysId);

            // A null or empty result is passed through unchanged, without any renaming.
            if (result == null || result.Length == 0)
                return result;

            // Count how many known label values appear exactly once. Labels that appear
            // on more than one field must keep their raw fallback so columns don't collide.
            var labelCounts = table.KnownFields.Values
                .Where(a => !string.IsNullOrWhiteSpace(a.Label))
                .GroupBy(a => a.Label!, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(a => a.Key, a => a.Count(), StringComparer.OrdinalIgnoreCase);
            // This set holds every name a column could already carry: table fields, returned
            // columns and sys_id. A label that equals one of these names is not used as a new
            // name.
            var resultNames = new HashSet<string>(table.FieldNames, StringComparer.OrdinalIgnoreCase);
            resultNames.UnionWith(result.Select(a => a.Name));
            resultNames.Add("sys_id");

            return result.Select(f =>
            {
                // sys_id always keeps its raw name, even when the table gives it a label.
                if (string.Equals(f.Name, "sys_id", StringComparison.OrdinalIgnoreCase))
                    return f;
                if (!table.KnownFields.TryGetValue(f.Name, out var fieldDescriptor))
                    return f;
                if (string.IsNullOrWhiteSpace(fieldDescriptor.Label))
                    return f;
                var label = fieldDescriptor.Label!;
                // Skip the rename unless BOTH the label is unique within the table
                // AND the label itself isn't already claimed by another column.
                if (labelCounts[label] != 1)
                    return f;
                // A label that matches a different column's name is left unused. Otherwise two
                // output columns could share a name. A label equal to the column's own name, up to
                // case, is still applied.
                if (resultNames.Contains(label)
                    && !string.Equals(label, f.Name, StringComparison.OrdinalIgnoreCase))
                    return f;
                // Only the name changes. The column data and its metadata are reused as they are.
                return new Field(label, f.Column, f.MetaColumn);
            }).ToArray();
        }

        /// <summary>
        /// Removes the sys_id column from the imported dataset when the caller
        /// did not request it, or moves it to the first position when it was requested.
        /// </summary>
        /// <param name="fields">Imported fields, or null when the import produced nothing</param>
        /// <param name="importSysId">Whether the caller requested the sys_id column</param>
        /// <returns>Filtered field array, or null when the input was null</returns>
        private static Field[]? FilterIdColumnIfRequested(Field[]? fields, bool importSysId)
        {   
            if (fields == null || fields.Length == 0)
                return fields;
            
            // sys_id is matched without regard to case, so an entry named "SYS_ID" is also moved
            // or removed.
            int sysIdIndex = Array.FindIndex(fields, f => string.Equals(f.Name, "sys_id", StringComparison.OrdinalIgnoreCase));
            if (sysIdIndex < 0)
            {
                // When sys_id was requested, it must come back in the data. A silent omission
                // would shift the meaning of column 0 for callers.
                if (importSysId)
                    throw new InvalidOperationException("sys_id was requested but is missing from the imported dataset.");
                    
                return fields;
            }
            
            if (!importSysId)
                return fields.Where((f, i) => i != sysIdIndex).ToArray();
            
            // Move sys_id to position 0 if it wasn't already.
            if (sysIdIndex == 0)
                return fields;
            
            // The order is stable apart from sys_id. For example, fields [a, sys_id, b] become
            // [sys_id, a, b].
            var reordered = new Field[fields.Length];
            reordered[0] = fields[sysIdIndex];
            int j = 1;
            for (var i = 0; i < fields.Length; i++)
            {
                if (i == sysIdIndex) continue;
                reordered[j++] = fields[i];
            }
            return reordered;
        }
        
        /// <summary>
        /// Lists tables from ServiceNow
        /// </summary>
        /// <param name="importAction">The import action</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>List of tables from ServiceNow</returns>
        public async Task<Field[]> ImportTables(ImportServiceNowCommandTables importAction, CancellationToken token)
        {
            var tableList = await ListTableMetadata(token).ConfigureAwait(false);

            var tableLabels = new ColumnBuilder(StringResolver.Lookup(-1523462538));
            var tableNames = new ColumnBuilder(StringResolver.Lookup(-1523380230));
            foreach (var table in tableList)
            {
                tableLabels.Add(Cell.ToText(table.Label));
                tableNames.Add(Cell.ToText(table.Name));
            }

            return [tableLabels.ToField(), tableNames.ToField()];
        }
        
        /// <summary>
        /// Lists fields from a table in ServiceNow
        /// </summary>
        /// <param name="importAction">ImportAction to list the fields with</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>List of fields from a Service Now table</returns>
        public async Task<Field[]> ImportFields(ImportServiceNowCommandTableFields importAction, CancellationToken token)
        {
            var tableName = importAction.TableName.GetTextValue(
                importAction.Action.Module.Parameters, importAction.Action.FirstInput, false);
            
            var table = await _schemaProvider.LoadTableDescriptorAsync(tableName, token).ConfigureAwait(false);

            var fieldNames = table.FieldNames.ToList();
            // sys_id is always listed first, even when the table metadata leaves it out.
            if (!fieldNames.Contains("sys_id", StringComparer.OrdinalIgnoreCase))
                fieldNames.Insert(0, "sys_id");

            var columnName = new ColumnBuilder(StringResolver.Lookup(-1523380230));
            var columnLabel = new ColumnBuilder(StringResolver.Lookup(-1523462538));
            var columnType = new ColumnBuilder("Type");
            var columnChoice = new ColumnBuilder("Choice");
            var columnReadOnly = new ColumnBuilder("Read only");
            foreach (var name in fieldNames)
            {
                // Names without metadata are still listed. Their label falls back to the name
                // itself.
                table.KnownFields.TryGetValue(name, out var info);
                columnLabel.Add(Cell.ToText(info?.Label ?? name));
                columnName.Add(Cell.ToText(name));
                
                // Map SN's internal type names onto the names shown in the Type column.
                var typeName = info?.TypeName;
                string displayType;
                if (typeName == StringResolver.Lookup(-1523462577) || typeName == StringResolver.Lookup(-1523474764))
                    displayType = StringResolver.Lookup(-1523462618);
                else if (typeName == StringResolver.Lookup(-1523462599))
                    displayType = StringResolver.Lookup(-1523329970);
                else
                    displayType = typeName ?? (info == null ? StringResolver.Lookup(-1523462648) : StringResolver.Lookup(-1523462634));
                columnType.Add(Cell.ToText(displayType));
                columnChoice.Add(Cell.NewBoolean(info?.IsChoice ?? false));

                // System-managed fields are shown as read-only even when their metadata does not
                // say so, matching the check that rejects them on update.
                bool isReadOnly = info?.IsReadOnly == true
                                  || SystemManagedFields.Contains(name);
                columnReadOnly.Add(Cell.NewBoolean(isReadOnly));
            }
            
            return
            [
                columnLabel.ToField(), columnName.ToField(), columnType.ToField(), 
                columnChoice.ToField(), columnReadOnly.ToField()
            ];
        }

        /// <summary>
        /// Builds a result for every row of the dataset carrying the same (combined) error message
        /// </summary>
        private static IReadOnlyCollection<ServiceNowExportClient.ExportItemResult> BuildUniformResults(int rowCount, IEnumerable<string> errors)
        {
            // Repeated messages are collapsed, so each distinct error appears once in the combined
            // text.
            var message = string.Join(", ", errors.Distinct());
            // Row ids run from 1 to rowCount, in line with the 1-based ids used elsewhere.
            return Enumerable.Range(1, rowCount)
                .Select(row => new ServiceNowExportClient.ExportItemResult(row, message))
                .ToArray();
        }

        /// <summary>
        /// Handles mapping errors that apply to every row of the dataset
        /// </summary>
        private static CommandResult HandleMappingErrors(
            Dataset dataset,
            int rowCount,
            IEnumerable<string> errors,
            ServiceNowResultHandlingOption resultHandlingOption,
            string operation)
        {
            var results = BuildUniformResults(rowCount, errors);
            if (resultHandlingOption == ServiceNowResultHandlingOption.ThrowException)
                ThrowOnErrors(results, operation);
            return HandleResults(dataset, results, resultHandlingOption);
        }

        /// <summary>
        /// Throws when any of the results carries an error message
        /// </summary>
        /// <param name="results">Per-row results</param>
        /// <param name="operation">Name of the operation used in the exception message</param>
        private static void ThrowOnErrors(IEnumerable<ServiceNowExportClient.ExportItemResult> results, string operation)
        {
            var errors = results
                .Where(a => !a.HasNoMessage())
                .Select(a => $"{StringResolver.Lookup(-1523462127)}{a.GetId()}{StringResolver.Lookup(-1523378038)}{a.GetMessage()}")
                .ToArray();
            if (errors.Length == 0)
                return;

            throw new InvalidOperationException("Cannot " + operation + " ServiceNow records: " + string.Join(", ", errors));
        }

        /// <summary>
        /// Builds a dataset from the original rows that either failed (with an error column) or succeeded
        /// </summary>
        /// <param name="dataset">The original dataset</param>
        /// <param name="results">Per-row results</param>
        /// <param name="withErrors">True to return failed rows with their errors, false to return succeeded rows</param>
        private static Dataset BuildResultDataset(Dataset dataset, IEnumerable<ServiceNowExportClient.ExportItemResult> results, bool withErrors)
        {
            // Results are sorted by row, so the output keeps the input order even though local and
            // server failures were collected separately.
            var selected = results
                .Where(a => withErrors ? !a.HasNoMessage() : a.HasNoMessage())
                .OrderBy(a => a.GetId())
                .ToArray();
            var fields = dataset.Fields.ToArray();
            var columns = fields
                .Select<Field, IProtoColumn>(f => new ProtoColumn(f.Name, f.MetaColumn))
                .ToArray();
            var errorColumn = withErrors ? new ProtoColumn(StringResolver.Lookup(-1523473114)) : null;

            foreach (var result in selected)
            {
                // Ids are 1-based row numbers, so 1 is subtracted to index the original field.
                var row = result.GetId() - 1;
                for (var i = 0; i < fields.Length; i++)
                {
                    var cell = fields[i][row];
                    var column = columns[i];
                    // Missing cells are copied as nothing, which keeps every column the same
                    // length.
                    if (cell is null)
                        column.AddNothing();
                    else
                        ProtoColumnExtensions.AddFromCell(column, cell);
                }
                if (withErrors)
                    errorColumn!.AddError(result.GetMessage());
            }

            var outputFields = DatasetModule.FromProtoColumns(columns).ToList();
            if (withErrors)
                outputFields.Add(errorColumn!.ToField());
            return new Dataset(outputFields);
        }

        /// <summary>
        /// Builds the mapping of dataset column names to ServiceNow field names
        /// </summary>
        private static Dictionary<string, string> BuildExportNameMap(
            Dataset dataset,
            ExportDbColumnMappingMode columnMappingMode,
            NamePairCollection fieldMappings)
        {
            var nameMappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (columnMappingMode == ExportDbColumnMappingMode.ColumnByName)
            {
                foreach (var field in dataset.Fields)
                    nameMappings[field.Name] = field.Name;
                return nameMappings;
            }

            var datasetNames = new HashSet<string>(dataset.Fields.Select(a => a.Name), StringComparer.OrdinalIgnoreCase);
            foreach (var pair in fieldMappings)
            {
                // Pairs whose source column is not in the dataset, or that have a blank target,
                // are dropped without an error.
                if (datasetNames.Contains(pair.Name1) && !string.IsNullOrWhiteSpace(pair.Name2))
                    nameMappings[pair.Name1] = pair.Name2;
            }
            return nameMappings;
        }

        /// <summary>
        /// Builds the JSON payload for a single row
        /// </summary>
        /// <param name="requests">Mapped fields to write</param>
        /// <param name="row">Row index</param>
        /// <param name="table">Target table descriptor</param>
        /// <param name="choices">Resolved choice values of the choice fields</param>
        /// <param name="error">Combined error message, or null when the row is valid</param>
        private static JObject BuildPayload(
            IReadOnlyCollection<FieldRequest> requests,
            int row,
            ServiceNowTableDescriptor table,
            IReadOnlyDictionary<string, ServiceNowTableService.FieldResolution> choices,
            out string? error)
        {
            var payload = new JObject();
            var errors = new List<string>();
            foreach (var request in requests)
            {
                // Fields without metadata are written as their raw text, with no conversion.
                table.KnownFields.TryGetValue(request.RequestName, out var descriptor);
                if (!TryFormatValue(request.RequestField, row, descriptor, out var value, out var formatError))
                {
                    errors.Add(formatError!);
                }
                else if (value != null)
                {
                    // Choice cells are translated to the stored choice value, and an unknown
                    // choice fails only this row.
                    if (descriptor?.IsChoice == true
                        && !ServiceNowTableService.TryResolveFieldName(request.RequestName, value, choices, out value, out var choiceError))
                        errors.Add(choiceError);
                    else
                        payload[request.RequestName] = value;
                }
            }

            // A row with errors still returns a partial payload. Callers decide by the error
            // alone.
            error = errors.Count == 0 ? null : string.Join(", ", errors);
            return payload;
        }

        /// <summary>
        /// Reads the cell value and formats date/time values into the ServiceNow format
        /// </summary>
        /// <returns>False when the value cannot be converted to the field's type</returns>
        private static bool TryFormatValue(
            Field field,
            int row,
            ServiceNowTableDescriptor.FieldDescriptor? descriptor,
            out string? value,
            out string? error)
        {
            value = GetCellContent(field, row);
            error = null;
            // Empty cells, fields without metadata and choice fields are passed through without
            // conversion.
            if (value == null || descriptor == null || descriptor.IsChoice)
                return true;

            string? format = descriptor.FieldType switch
            {
                ServiceNowTableDescriptor.FieldType.SnGlideDate
                    or ServiceNowTableDescriptor.FieldType.SnDate => StringResolver.Lookup(-1523329056),
                ServiceNowTableDescriptor.FieldType.SnGlideDateTime
                    or ServiceNowTableDescriptor.FieldType.SnDateTime => StringResolver.Lookup(-1523335593),
                _ => null
            };
            if (format == null)
                return true;

            var cell = field[row];
            var date = default(DateTime);
            bool parsed;
            // Number cells are taken as OLE Automation dates.
            if (cell is Cell.Number number)
                parsed = DateTimeUtil.TryConvertOADate(number.Item, ref date);
            else if (cell is Cell.Text text)
                parsed = DateTime.TryParseExact(text.Item, StringResolver.Lookup(-1523329056), CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                         || DateTime.TryParseExact(text.Item, StringResolver.Lookup(-1523335593), CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
            else
                parsed = false;

            if (!parsed)
            {
                var expected = format == StringResolver.Lookup(-1523329056)
                    ? StringResolver.Lookup(-1523329970)
                    : StringResolver.Lookup(-1523462618);
                error = StringResolver.Lookup(-1523336489) + value + StringResolver.Lookup(-1523463267) + expected
                        + StringResolver.Lookup(-1523463291) + descriptor.Name + StringResolver.Lookup(-1523346500);
                return false;
            }

            value = date.ToString(format, CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>
        /// Returns the textual content of a cell, or null when the cell holds no usable value
        /// </summary>
        private static string? GetCellContent(Field field, int row)
        {
            var cell = field[row];
            // Nothing, error and empty cells, and text that is only whitespace, count as no value.
            // Such a field is left out of the payload instead of being cleared.
            if (cell is null || cell.IsNothing || cell.IsError || cell.IsEmpty)
                return null;
            if (string.IsNullOrWhiteSpace(cell.Content))
                return null;
            return cell.Content;
        }
        
        /// <summary>
        /// Updates existing record(s) in the specified ServiceNow table using values from the provided
        /// <paramref name="dataset"/>. Column-to-field mapping is resolved via <paramref name="columnMappingMode"/>
        /// plus (optional) <paramref name="fieldMappings"/>. Rows are sent in batches of 50.
        /// </summary>
        /// <param name="tableName">The name of the target ServiceNow table. Cannot be null or empty.</param>
        /// <param name="dataset">The dataset containing source data for the update. Must include the required identifier field.</param>
        /// <param name="columnMappingMode">Controls how dataset columns are mapped to ServiceNow fields when updating records.</param>
        /// <param name="fieldMappings">A collection of mappings between dataset columns and ServiceNow fields.</param>
        /// <param name="resultHandlingOption">The handler for the result postprocessing.</param>
        /// <param name="sysIdFieldName">The name of the field in the dataset that contains the identifier for each record to update.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the operation.</param>
        /// <returns>A task that represents the asynchronous update operation. The task result contains a <see
        /// cref="CommandResult"/> describing the outcome of the update.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="sysIdFieldName"/> is null or empty.</exception>
        /// <exception cref="Exception">Thrown if no field in <paramref name="dataset"/> matches the provided <paramref name="sysIdFieldName"/>.</exception>
        public async Task<CommandResult> UpdateRecords(
            string tableName, 
            Dataset dataset,
            ExportDbColumnMappingMode columnMappingMode, NamePairCollection fieldMappings,
            ServiceNowResultHandlingOption resultHandlingOption,
            string sysIdFieldName,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            StringUtil.EnsureNonEmptyStringArgument(tableName, "Table Name");
            if (string.IsNullOrWhiteSpace(sysIdFieldName))
                throw new ArgumentNullException(nameof(sysIdFieldName), StringResolver.Lookup(-1523462159));
            var idColumn =
                (dataset.FindField(sysIdFieldName) ??
                throw new Exception($"Dataset does not contain a field named “{sysIdFieldName}”.")).Value;
            var rowCount = idColumn.Length;
            
            if (rowCount == 0)
                return CommandResult.OnlyHeaders(dataset);
            
            // Resolve the table schema once for the full update batch
            var schema = await _schemaProvider.LoadTableDescriptorAsync(tableName, cancellationToken).ConfigureAwait(false);
            tableName = schema.Name;
            
            // Build up the mapping context
            Dictionary<string, string> nameMappings = BuildExportNameMap(dataset, columnMappingMode, fieldMappings);
            // When several dataset columns share a name up to case, only the first is used for
            // writing.
            var columns = dataset.Fields.GroupBy(a => a.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(a => a.Key, a => a.First(), StringComparer.OrdinalIgnoreCase);
            
            // Local mapping pass that validates users mapping
            var errors = new List<string>();
            var fieldRequests = new List<FieldRequest>();
            foreach (var match in nameMappings)
            {
                // The id column is only used to address the record. It is never written as a field
                // value.
                if (string.Equals(match.Key, sysIdFieldName, StringComparison.OrdinalIgnoreCase) 
                    || !columns.TryGetValue(match.Key, out var col))
                    continue;

                if (!ServiceNowTableService.TryResolveColumn(match.Value, schema, columnMappingMode, out var schemaFieldName, out var resolveError))
                {
                    errors.Add(resolveError);
                    continue;
                }
                // sys_id is the record key. A column mapped onto it is dropped here rather than
                // being sent as a field update.
                if (string.Equals(schemaFieldName, "sys_id", StringComparison.OrdinalIgnoreCase))
                    continue;

                // TryResolveColumn returned a name of this table, so the indexer is expected to
                // find its descriptor.
                var fieldDescriptor = schema.KnownFields[schemaFieldName];
                if (SystemManagedFields.Contains(schemaFieldName))
                    errors.Add(StringResolver.Lookup(-1523462319) + schemaFieldName + StringResolver.Lookup(-1523462346));
                else if (IsWriteProtected(fieldDescriptor))
                    errors.Add(StringResolver.Lookup(-1523462319) + schemaFieldName + StringResolver.Lookup(-1523462409));
                else if (fieldRequests.Any(a => string.Equals(a.RequestName, schemaFieldName, StringComparison.OrdinalIgnoreCase)))
                    errors.Add(StringResolver.Lookup(-1523462456) + schemaFieldName + StringResolver.Lookup(-1523346500));
                else
                    fieldRequests.Add(new FieldRequest(schemaFieldName, col));
            }
            // Mapping errors hold for every row, so they are reported before any request is sent
            // and no record is changed. The per-row result lists the same combined message on each
            // row.
            if (errors.Count != 0)
                return HandleMappingErrors(dataset, rowCount, errors, resultHandlingOption, "update");
            
            // At this point every mapped column was either the id column or sys_id, so there would
            // be nothing to write.
            if (fieldRequests.Count == 0)
                throw new InvalidOperationException(StringResolver.Lookup(-1523462736));

            var rowResults = new List<ServiceNowExportClient.ExportItemResult>();
            var choiceFieldNames = fieldRequests
                .Select(a => a.RequestName)
                .Where(name => schema.KnownFields.TryGetValue(name, out var descriptor) && descriptor.IsChoice)
                .ToArray();
            // Choice metadata is fetched once for all mapped choice fields, not once per row or
            // per batch.
            var choices = await _schemaProvider.GetFieldMetadataAsync(schema, choiceFieldNames, cancellationToken).ConfigureAwait(false);

            for (var offset = 0; offset < rowCount; offset += BatchSize)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Batches hold at most 50 rows. For example, 120 rows are sent as 50, 50 and 20.
                var count = Math.Min(BatchSize, rowCount - offset);
                var payloadChunk = new List<ServiceNowExportClient.ExportItem>(count);
                for (var i = 0; i < count; i++)
                {
                    var row = offset + i;
                    if (!TryGetSysId(idColumn, row, out var sysId, out var sysIdError))
                    {
                        // Result ids are 1-based row numbers, so row 0 is reported as 1.
                        // BuildResultDataset subtracts the 1 again.
                        var failure = new ServiceNowExportClient.ExportItemResult(row + 1, sysIdError);
                        if (resultHandlingOption == ServiceNowResultHandlingOption.ThrowException)
                            ThrowOnErrors(new SingleItemList<ServiceNowExportClient.ExportItemResult>(failure), "update");
                        rowResults.Add(failure);
                        continue;
                    }

                    // The payload is still built when the row has errors. Only the error decides
                    // whether the row is sent.
                    var payload = BuildPayload(fieldRequests, row, schema, choices, out var payloadError);
                    if (!string.IsNullOrWhiteSpace(payloadError))
                    {
                        var failure = new ServiceNowExportClient.ExportItemResult(row + 1, payloadError);
                        if (resultHandlingOption == ServiceNowResultHandlingOption.ThrowException)
                            ThrowOnErrors(new SingleItemList<ServiceNowExportClient.ExportItemResult>(failure), "update");
                        rowResults.Add(failure);
                    }
                    else
                    {
                        payloadChunk.Add(new ServiceNowExportClient.ExportItem(row + 1, sysId, payload));
                    }
                }

                // When every row of a batch failed locally, no request is made for that batch.
                if (payloadChunk.Count == 0)
                    continue;

                // In ThrowException mode, the batches sent before a failing one have already been
                // written to the instance when the exception is raised. Only the rows after the
                // failure are not sent.
                var submitted = await _exportClient.SubmitItemsAsync(tableName, payloadChunk, cancellationToken);
                if (resultHandlingOption == ServiceNowResultHandlingOption.ThrowException)
                    ThrowOnErrors(submitted, "update");
                // Rows that fail locally and rows submitted to the server both end up in the same
                // list. The list is not ordered by row; BuildResultDataset sorts it.
                rowResults.AddRange(submitted);
            }
            
            return HandleResults(dataset, rowResults, resultHandlingOption);
        }
        
        /// <summary>
        /// Builds the command result from the per-row results based on the configured option.
        /// </summary>
        /// <param name="originalDataset">The original dataset handled</param>
        /// <param name="results">Per-row results</param>
        /// <param name="resultHandlingOption">Configured option for dealing with results</param>
        /// <returns>Result post result handling</returns>
        private static CommandResult HandleResults(
            Dataset originalDataset, 
            IReadOnlyCollection<ServiceNowExportClient.ExportItemResult> results,
            ServiceNowResultHandlingOption resultHandlingOption)
        {
            switch (resultHandlingOption)
            {
                case ServiceNowResultHandlingOption.ThrowException:
                    // In throw mode, reaching this point means no row carried an error, so the
                    // input dataset is returned unchanged.
                    return new CommandResult(originalDataset, null);
                
                case ServiceNowResultHandlingOption.ReturnErrors:
                    // When nothing failed, the result keeps the columns but has no rows.
                    if (results.Count(a => !a.HasNoMessage()) == 0)
                        return CommandResult.OnlyHeaders(originalDataset);
                    return new CommandResult(BuildResultDataset(originalDataset, results, true), null);
                
                case ServiceNowResultHandlingOption.Ignore:
                    // Ignore returns only the rows that succeeded. Failed rows are counted into a
                    // warning instead of being returned.
                    var commandResult = new CommandResult(BuildResultDataset(originalDataset, results, false), null);
                    var failed = results.Count(a => !a.HasNoMessage());
                    if (failed != 0)
                        commandResult.AddWarning(StringResolver.Lookup(-1523474188) + failed + StringResolver.Lookup(-1523345965));
                    return commandResult;
                
                default:
                    throw new ArgumentOutOfRangeException(StringResolver.Lookup(-1523463321));
            }
        }

        /// <summary>
        /// Deletes records from the specified ServiceNow table using the sys_id values held in the
        /// <paramref name="sysIdFieldName"/> column of the provided <paramref name="dataset"/>.
        /// Rows are processed in batches of 50.
        /// </summary>
        /// <param name="tableName">The name of the ServiceNow table from which records are to be deleted. Cannot be null or empty.</param>
        /// <param name="dataset">The dataset containing records to be deleted.</param>
        /// <param name="sysIdFieldName">The name of the dataset column holding the sys_id of each record.</param>
        /// <param name="failureMode">Controls how errors are handled during deletion.</param>
        /// <param name="token">A cancellation token that can be used to cancel the operation.</param>
        public async Task<CommandResult> DeleteRecords(
            string tableName,
            Dataset dataset,
            string? sysIdFieldName,
            ServiceNowDeleteErrorHandlingOption failureMode,
            CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            StringUtil.EnsureNonEmptyStringArgument(tableName, "Table Name");
            if (string.IsNullOrWhiteSpace(sysIdFieldName))
                throw new ArgumentNullException(nameof(sysIdFieldName), StringResolver.Lookup(-1523462159));

            var idColumn = (dataset.FindField(sysIdFieldName)
                            ?? throw new Exception($"Dataset does not contain a field named “{sysIdFieldName}”.")).Value;
            var rowCount = idColumn.Length;
            // An empty id column returns the headers without contacting the instance.
            if (rowCount == 0)
                return CommandResult.OnlyHeaders(dataset);
            
            // Resolve the canonical SN identifier
            tableName = await ResolveTableNameAsync(tableName, token).ConfigureAwait(false);
            
            var results = new List<ServiceNowExportClient.ExportItemResult>();
            for (var offset = 0; offset < rowCount; offset += BatchSize)
            {
                token.ThrowIfCancellationRequested();

                var count = Math.Min(BatchSize, rowCount - offset);
                var toDelete = new List<ServiceNowExportClient.ExportItem>(count);
                for (var i = 0; i < count; i++)
                {
                    var row = offset + i;
                    if (!TryGetSysId(idColumn, row, out var sysId, out var sysIdError))
                    {
                        var failure = new ServiceNowExportClient.ExportItemResult(row + 1, sysIdError);
                        if (failureMode == ServiceNowDeleteErrorHandlingOption.ThrowException)
                            ThrowOnErrors(new SingleItemList<ServiceNowExportClient.ExportItemResult>(failure), "delete");
                        results.Add(failure);
                    }
                    else
                    {
                        toDelete.Add(new ServiceNowExportClient.ExportItem(row + 1, sysId, null));
                    }
                }

                if (toDelete.Count == 0)
                    continue;

                // Delete items carry no payload. Only the sys_id of each row is sent.
                var deleted = await _exportClient.SubmitDefaultItemsAsync(tableName, toDelete, token);
                if (failureMode == ServiceNowDeleteErrorHandlingOption.ThrowException)
                    ThrowOnErrors(deleted, "delete");
                results.AddRange(deleted);
            }

            var failures = results.Where(a => !a.HasNoMessage()).ToArray();
            switch (failureMode)
            {
                case ServiceNowDeleteErrorHandlingOption.ThrowException:
                    // In throw mode any failure has already been thrown, so reaching here means
                    // every row was deleted.
                    return new CommandResult(dataset, null);

                case ServiceNowDeleteErrorHandlingOption.ReturnErrors:
                    if (failures.Length == 0)
                        return CommandResult.OnlyHeaders(dataset);
                    return new CommandResult(BuildResultDataset(dataset, results, true), null);

                case ServiceNowDeleteErrorHandlingOption.IgnoreRows:
                    // When every row succeeds, the input dataset comes back as is. When any row
                    // fails, the result is empty and each failure is listed in a warning.
                    if (failures.Length == 0)
                        return new CommandResult(dataset, null);
                    var messages = failures
                        .Select(a => $"{StringResolver.Lookup(-1523462127)}{a.GetId()}{StringResolver.Lookup(-1523378038)}{a.GetMessage()}")
                        .ToArray();
                    return CommandResult.EmptyWithWarnings(
                        new SingleItemList<string>(StringResolver.Lookup(-1523462200) + string.Join(", ", messages)));

                default:
                    throw new ArgumentOutOfRangeException(StringResolver.Lookup(-1523462234));
            }
        }

        /// <summary>
        /// Reads and validates the sys_id of a row (32 hexadecimal characters)
        /// </summary>
        /// <returns>False when the row holds no valid sys_id</returns>
        private static bool TryGetSysId(Field field, int row, out string? sysId, out string? error)
        {
            sysId = GetCellContent(field, row);
            error = null;
            if (string.IsNullOrWhiteSpace(sysId))
            {
                error = StringResolver.Lookup(-1523463334);
                return false;
            }

            // Whitespace around the id is trimmed before it is checked and sent.
            sysId = sysId.Trim();
            // A valid sys_id is exactly 32 hexadecimal characters in either case. Any other length
            // or character fails only this row.
            if (sysId.Length == 32 && sysId.All(IsHexDigit))
                return true;

            error = StringResolver.Lookup(-1523336489) + sysId + StringResolver.Lookup(-1523463355);
            return false;
        }

        /// <summary>
        /// Checks whether the character is a hexadecimal digit
        /// </summary>
        private static bool IsHexDigit(char c)
        {
            // Only ASCII hex digits match. Other Unicode digits do not count.
            return c is >= '0' and <= '9' or >= 'a' and <= 'f' or >= 'A' and <= 'F';
        }

        /// <summary>
        /// Establishes a basic connection to ServiceNow.
        /// </summary>
        /// <param name="token">Cancellation token</param>
        public async Task TestConnectionAsync(CancellationToken token)
        {
            var queryParts = new List<(string Name, string Value)>()
            {
                ("sysparm_fields", "name, super_class"),
                (StringResolver.Lookup(-1523462675), "1"),
                (StringResolver.Lookup(-1523461967), StringResolver.Lookup(-1523461955)),
                ("sysparm_exclude_reference_link", "true")
            };

            var request = BuildRelativeUrl("table/sys_dictionary", queryParts);

            // Only the success of the request matters. The response body is discarded.
            await _api.GetRequest(request).ExecuteGetJToken(token);
        }

        /// <summary>
        /// Disposes this driver and releases all resources associated with it.
        /// </summary>
        public void Dispose()
        {
            // The field is cleared before the client is disposed, so a second call to Dispose does
            // nothing.
            var client = _client;
            _client = null;
            client?.Dispose();
        }

        /// <summary>
        /// Adds authentication mechanism to the integrator
        /// </summary>
        private void ConfigureServiceNowAuth(IAuthBuilder builder)
        {
            // Credentials are read through callbacks, so they are taken from the connector when a
            // request is made, not when the driver is built.
            switch (_connector.AuthenticationType)
            {
                case ServiceNowAuthenticationType.BasicAuth:
                    builder.UseBasicProvider(GetUsername, GetPassword);
                    break;
                case ServiceNowAuthenticationType.OAuth2:
                    builder.UseOAuth2(_connector);
                    break;
                default:
                    throw new ArgumentException(
                        StringResolver.Lookup(-1523463397) + _connector.AuthenticationType + StringResolver.Lookup(-1523378478));
            }
        }
        
        /// <summary>
        /// Returns the username of the authorized user based on <see cref="ServiceNowDataConnector"/>
        /// </summary>
        /// <returns>String username</returns>
        private string GetUsername() => _connector.Username;
        
        /// <summary>
        /// Returns the password of the authorized user based on <see cref="ServiceNowDataConnector"/>
        /// </summary>
        /// <returns>Password string</returns>
        private string GetPassword() => _connector.UserPassword;

        /// <summary>
        /// Builds the url of the next page to fetch from the paging state held in the import filter
        /// </summary>
        /// <param name="context">Retrieval context containing details about the data fetching operation being driven by this handler</param>
        private string ComposeNextUrl(IntegratorContext context)
        {
            var encodedQuery = context.QueryArgs[Morph.DataDrivers.Common.Uri.QueryArg.RawQuery];
            var f = context.FilterArgs.GetFilteringProperty<ServiceNowImportFilter>()
                    ?? throw new InvalidOperationException("ServiceNowImportFilter is required.");

            // The raw query argument holds the table name, which becomes the path of each page
            // URL.
            return BuildTableUrl(encodedQuery, f);
        }

        /// <summary>
        /// A dataset column mapped to a ServiceNow field
        /// </summary>
        private sealed record FieldRequest(string RequestName, Field RequestField);
    }
}
