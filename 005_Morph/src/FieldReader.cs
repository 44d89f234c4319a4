using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.Integrators;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reads the pages a <see cref="QueryExecutor"/> fetches into fields. The tokens at the records path of
/// each page are the records; each record goes first to the record callback, then through the column
/// mapping rules, and fills one pass of a <see cref="ColumnScope"/>. The page being read is the scope's
/// metadata.
/// </summary>
internal sealed class FieldReader : IFieldProvider
{
    /// <summary>
    /// Called once for each record, before the mapping rules run on it.
    /// </summary>
    public delegate void TokenCallback(ColumnScope scope, JToken record);

    private readonly QueryExecutor executor;
    private string recordsPath;
    private JsonMappingBuilder mapping;
    private TokenCallback onRecord;

    private FieldReader(QueryExecutor executor)
    {
        this.executor = executor ?? throw new ArgumentNullException(nameof(executor));
    }

    public static IFieldProvider Create(QueryExecutor executor)
    {
        return new FieldReader(executor);
    }

    FieldReader IFieldProvider.AddField(string name, Action<ColumnRegistry> configure)
    {
        if (name == null)
            throw new ArgumentNullException(nameof(name));
        if (configure == null)
            throw new ArgumentNullException(nameof(configure));
        var builder = new JsonMappingBuilder();
        configure(builder);
        recordsPath = name;
        mapping = builder;
        return this;
    }

    FieldReader IFieldProvider.AddFromOptions(TokenCallback callback)
    {
        onRecord = callback;
        return this;
    }

    /// <summary>
    /// Requests every page and returns the columns read from their records (empty columns included).
    /// </summary>
    public async Task<Field[]> GetFieldsAsync(QueryArgs queryArgs, FilterArgs filterArgs, CancellationToken cancellation)
    {
        if (mapping == null)
            throw new InvalidOperationException("No records path is mapped");

        var scope = new ColumnScope(filterArgs, Schema.Dynamic);
        IList<JToken> pages = await executor.GetEntitiesAsync<JToken>(null, queryArgs, filterArgs, cancellation).ConfigureAwait(false);
        await ReadPagesAsync(scope, pages, cancellation).ConfigureAwait(false);
        return scope.GetFieldArray(false);
    }

    /// <summary>
    /// <see cref="GetFieldsAsync(QueryArgs, FilterArgs, CancellationToken)"/> that reads no more than
    /// <paramref name="topRows"/> records when it is given; null reads them all.
    /// </summary>
    public async Task<Field[]> GetFieldsAsync(QueryArgs queryArgs, FilterArgs filterArgs, int? topRows, CancellationToken cancellation)
    {
        if (mapping == null)
            throw new InvalidOperationException("No records path is mapped");

        var scope = new ColumnScope(filterArgs, Schema.Dynamic);
        IList<JToken> pages = await executor.GetEntitiesAsync<JToken>(null, queryArgs, filterArgs, cancellation).ConfigureAwait(false);
        await ReadPagesAsync(scope, pages, topRows, cancellation).ConfigureAwait(false);
        return scope.GetFieldArray(false);
    }

    /// <summary>
    /// <see cref="GetFieldsAsync(QueryArgs, FilterArgs, CancellationToken)"/> into a scope of the given schema
    /// (a fixed one gives its columns, in its order, whatever the records bring).
    /// </summary>
    public async Task<Field[]> GetFieldsBySchemaAsync(QueryArgs queryArgs, FilterArgs filterArgs, Schema schema, CancellationToken cancellation)
    {
        if (mapping == null)
            throw new InvalidOperationException("No records path is mapped");

        var scope = new ColumnScope(filterArgs, schema);
        IList<JToken> pages = await executor.GetEntitiesAsync<JToken>(null, queryArgs, filterArgs, cancellation).ConfigureAwait(false);
        await ReadPagesAsync(scope, pages, cancellation).ConfigureAwait(false);
        return scope.GetFieldArray(false);
    }

    /// <summary>
    /// Reads as <see cref="GetFieldsAsync(QueryArgs, FilterArgs, CancellationToken)"/> does and returns each
    /// column's name with its type hint.
    /// </summary>
    public async Task<Tuple<string, DynamicProtoColumn.MappingTypeHint>[]> GetMappingHintsAsync(QueryArgs queryArgs, FilterArgs filterArgs, bool skipEmptyColumns, CancellationToken cancellation)
    {
        if (mapping == null)
            throw new InvalidOperationException("No records path is mapped");

        var scope = new ColumnScope(filterArgs, Schema.Dynamic);
        IList<JToken> pages = await executor.GetEntitiesAsync<JToken>(null, queryArgs, filterArgs, cancellation).ConfigureAwait(false);
        await ReadPagesAsync(scope, pages, cancellation).ConfigureAwait(false);
        return scope.GetTupleArray(skipEmptyColumns);
    }

    /// <summary>
    /// Sends the requests the body factory builds, page by page, and returns the columns read from their
    /// records into a scope of the given schema.
    /// </summary>
    public async Task<Field[]> GetFieldsWithSchemaAsync(QueryArgs queryArgs, RequestBodyFactory bodyFactory, FilterArgs filterArgs, Schema schema, CancellationToken cancellation)
    {
        if (mapping == null)
            throw new InvalidOperationException("No records path is mapped");

        var scope = new ColumnScope(filterArgs, schema);
        IList<JToken> pages = await executor.GetTokensAsync(queryArgs, bodyFactory, filterArgs, cancellation).ConfigureAwait(false);
        await ReadPagesAsync(scope, pages, cancellation).ConfigureAwait(false);
        return scope.GetFieldArray(false);
    }

    /// <summary>
    /// <see cref="GetFieldsWithSchemaAsync"/> with a dynamic schema: the columns are those the records bring.
    /// </summary>
    public Task<Field[]> GetFieldsWithFactoryAsync(QueryArgs queryArgs, RequestBodyFactory bodyFactory, FilterArgs filterArgs, CancellationToken cancellation)
    {
        return GetFieldsWithSchemaAsync(queryArgs, bodyFactory, filterArgs, Schema.Dynamic, cancellation);
    }

    /// <summary>
    /// The records at the path. A wildcard member step at the end (<c>$.value.*</c>) stands, in JSONPath, for
    /// the items of an array as well as the members of an object; Newtonsoft's <c>SelectTokens</c> takes it
    /// for object members only, so the items of the arrays before it are taken here.
    /// </summary>
    private static IEnumerable<JToken> SelectRecords(JToken page, string path)
    {
        if (!path.EndsWith(".*", StringComparison.Ordinal) || path.EndsWith("..*", StringComparison.Ordinal))
            return page.SelectTokens(path);
        var records = new List<JToken>();
        foreach (JToken parent in page.SelectTokens(path.Substring(0, path.Length - 2)))
        {
            if (parent is JArray array)
                records.AddRange(array);
            else if (parent is JObject obj)
                records.AddRange(obj.PropertyValues());
        }
        return records;
    }

    private Task ReadPagesAsync(ColumnScope scope, IList<JToken> pages, CancellationToken cancellation)
        => ReadPagesAsync(scope, pages, null, cancellation);

    private async Task ReadPagesAsync(ColumnScope scope, IList<JToken> pages, int? topRows, CancellationToken cancellation)
    {
        var read = 0;
        foreach (JToken page in pages)
        {
            scope.SetMetadata(page);
            foreach (JToken record in SelectRecords(page, recordsPath))
            {
                if (topRows.HasValue && read++ >= topRows.Value)
                    return;
                cancellation.ThrowIfCancellationRequested();
                onRecord?.Invoke(scope, record);
                await mapping.ProcessAsync(scope, record, cancellation).ConfigureAwait(false);
                scope.CompletePass();
            }
        }
    }
}
