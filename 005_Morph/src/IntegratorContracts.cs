/*
 * Declares fluent builder contracts for mapping rows to objects, setting up batching and URI-based
 * requests, and registering column rules, along with small contracts for SQL commands, bulk export
 * and indexed sources. Each builder method returns the next interface in the chain, so the types
 * fix the order of calls. A mapper is finished through ThenMapRowTo and then ThenMapObjectTo. It
 * is then passed to UsingMapper, followed by UsingBatchingStrategy and UsingUriBuilder.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Database;
using Morph.DataDrivers.Integrators;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;

internal interface MapperBase<TSource, TTarget>
{
    /// <summary>
    /// Returning MapperBase again lets several column filters be chained before the row map is set.
    /// </summary>
    MapperBase<TSource, TTarget> SkipInputColumn(RowObjectMapper<TSource, TTarget>.ColumnFilter filter);
    IMapperBuilder<TSource, TTarget> ThenMapRowTo(RowObjectMapper<TSource, TTarget>.RowMapDelegate mapRow);
}

internal interface IMapperBuilder<TSource, TTarget>
{
    RowObjectMapper<TSource, TTarget> ThenMapObjectTo(RowObjectMapper<TSource, TTarget>.ObjectMapDelegate mapObject);
}

internal interface IIntegratorRequest<TSource, TTarget>
{
    IBatchingConfigurable<TSource, TTarget> UsingMapper(RowObjectMapper<TSource, TTarget> mapper);
}

internal interface IBatchingConfigurable<TSource, TTarget>
{
    BatchingRequest<TSource, TTarget> UsingBatchingStrategy(Action<BatchingStrategyContext<TSource, TTarget>> configure);
}

internal interface BatchingRequest<TSource, TTarget>
{
    RequestCommand<TSource, TTarget> UsingUriBuilder(Func<IntegratorContext, string> uriBuilder);
}

internal interface BatchingStrategyContext<TSource, TTarget>
{
    IFallbackStrategy<TSource, TTarget> UsingDefaultStrategy(int batchSize);
}

internal interface IFallbackStrategy<TSource, TTarget>
{
    /// <summary>
    /// Returning the same interface lets any number of fallback handlers be added after the default
    /// strategy.
    /// </summary>
    IFallbackStrategy<TSource, TTarget> AddFallbackStrategy(BatchingFallbackHandler<TSource, TTarget> handler);
}

internal interface IRequestBuilder
{
    IRequestConfigurable CreateUriIntegrator(Func<IntegratorContext, string> uriBuilder);
}

internal interface IRequestConfigurable
{
    QueryExecutor CreatePipeline();
    QueryExecutor AddResponseHandler(Func<IntegratorContext, JToken, bool> predicate, Action<IntegratorContext, JToken> handler);
}

internal interface ColumnRegistry
{
    IRuleBuilder MatchColumn(string sourceName, string targetName);
    ColumnRegistry AddHandler(string name, JsonMappingBuilder.TokenHandler handler);
}

/// <summary>
/// Because IRuleBuilder extends ColumnRegistry, a matched column can be refined with Negate or
/// Where, and the chain can go straight on to the next MatchColumn or AddHandler.
/// </summary>
internal interface IRuleBuilder : ColumnRegistry
{
    IRuleBuilder Negate();
    IRuleBuilder Where(Func<FilterArgs, bool> predicate);
}

internal interface IFieldProvider
{
    FieldReader AddField(string name, Action<ColumnRegistry> configure);
    FieldReader AddFromOptions(FieldReader.TokenCallback callback);
}

/// <summary>
/// Pairs one column with a target property, where Accessor takes a T and returns the value as an
/// object.
/// </summary>
internal struct ColumnBinding<T>
{
    public Type TargetType;
    public string ColumnName;
    public PropertyInfo Property;
    public string PropertyName;
    public Func<T, object> Accessor;
}

internal interface CustomSqlExecutor
{
    Task ExecuteCommandAsync(string code, int timeout, CancellationToken cancellationToken);
}

internal interface IBulkExporter
{
    Task<string[]> ExecuteAsync(Dataset dataset, DbColumnMapping[] mappings, CancellationToken cancellationToken);
}

internal interface SourceBase
{
    int GetIndex();
    string GetLabel();
}
