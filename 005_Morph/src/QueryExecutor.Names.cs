using System;
using Morph.DataDrivers.Integrators;
using Newtonsoft.Json.Linq;

/// <summary>
/// The names the drivers give the two steps of building a <see cref="QueryExecutor"/>: the URL factory
/// (<see cref="IRequestBuilder.CreateUriIntegrator"/>) and the paging check with its next-page step
/// (<see cref="IRequestConfigurable.AddResponseHandler"/>, or <see cref="IRequestConfigurable.CreatePipeline"/> for one page).
/// </summary>
internal static class QueryExecutorBuilderNames
{
    public static IRequestConfigurable UsingTarget(this IRequestBuilder builder, Func<IntegratorContext, string> urlFactory) => builder.CreateUriIntegrator(urlFactory);
    public static IRequestConfigurable RequestPagesUsingSelector(this IRequestBuilder builder, Func<IntegratorContext, string> urlFactory) => builder.CreateUriIntegrator(urlFactory);
    public static IRequestConfigurable UsingQuery(this IRequestBuilder builder, Func<IntegratorContext, string> urlFactory) => builder.CreateUriIntegrator(urlFactory);
    public static IRequestConfigurable UseRequestUrl(this IRequestBuilder builder, Func<IntegratorContext, string> urlFactory) => builder.CreateUriIntegrator(urlFactory);
    public static IRequestConfigurable PerformActionOnGetRequestUrl(this IRequestBuilder builder, Func<IntegratorContext, string> urlFactory) => builder.CreateUriIntegrator(urlFactory);
    public static IRequestConfigurable ResourceSelector(this IRequestBuilder builder, Func<IntegratorContext, string> urlFactory) => builder.CreateUriIntegrator(urlFactory);
    public static IRequestConfigurable WithUrl(this IRequestBuilder builder, Func<IntegratorContext, string> urlFactory) => builder.CreateUriIntegrator(urlFactory);
    public static IRequestConfigurable WithUrlFactory(this IRequestBuilder builder, Func<IntegratorContext, string> urlFactory) => builder.CreateUriIntegrator(urlFactory);
    public static IRequestConfigurable SetEndpoint(this IRequestBuilder builder, Func<IntegratorContext, string> urlFactory) => builder.CreateUriIntegrator(urlFactory);
    public static IRequestConfigurable BindData(this IRequestBuilder builder, Func<IntegratorContext, string> urlFactory) => builder.CreateUriIntegrator(urlFactory);
    public static IRequestConfigurable WithMakeUri(this IRequestBuilder builder, Func<IntegratorContext, string> urlFactory) => builder.CreateUriIntegrator(urlFactory);
    public static IRequestConfigurable Up(this IRequestBuilder builder, Func<IntegratorContext, string> urlFactory) => builder.CreateUriIntegrator(urlFactory);
    public static IRequestConfigurable WithCustomUrl(this IRequestBuilder builder, Func<IntegratorContext, string> urlFactory) => builder.CreateUriIntegrator(urlFactory);
    public static IRequestConfigurable ConfigureResourceFunction(this IRequestBuilder builder, Func<IntegratorContext, string> urlFactory) => builder.CreateUriIntegrator(urlFactory);
    public static IRequestConfigurable UsingUriBuilder(this IRequestBuilder builder, Func<IntegratorContext, string> urlFactory) => builder.CreateUriIntegrator(urlFactory);
    public static IRequestConfigurable OffsetWith(this IRequestBuilder builder, Func<IntegratorContext, string> urlFactory) => builder.CreateUriIntegrator(urlFactory);

    public static QueryExecutor WithPaging(this IRequestConfigurable builder, Func<IntegratorContext, JToken, bool> hasNextPage, Action<IntegratorContext, JToken> onNextPage) => builder.AddResponseHandler(hasNextPage, onNextPage);
    public static QueryExecutor FollowNextPages(this IRequestConfigurable builder, Func<IntegratorContext, JToken, bool> hasNextPage, Action<IntegratorContext, JToken> onNextPage) => builder.AddResponseHandler(hasNextPage, onNextPage);
    public static QueryExecutor UsingPagination(this IRequestConfigurable builder, Func<IntegratorContext, JToken, bool> hasNextPage, Action<IntegratorContext, JToken> onNextPage) => builder.AddResponseHandler(hasNextPage, onNextPage);
    public static QueryExecutor UsePaging(this IRequestConfigurable builder, Func<IntegratorContext, JToken, bool> hasNextPage, Action<IntegratorContext, JToken> onNextPage) => builder.AddResponseHandler(hasNextPage, onNextPage);
    public static QueryExecutor ContinueWhile(this IRequestConfigurable builder, Func<IntegratorContext, JToken, bool> hasNextPage, Action<IntegratorContext, JToken> onNextPage) => builder.AddResponseHandler(hasNextPage, onNextPage);
    public static QueryExecutor HasNextPageSelector(this IRequestConfigurable builder, Func<IntegratorContext, JToken, bool> hasNextPage, Action<IntegratorContext, JToken> onNextPage) => builder.AddResponseHandler(hasNextPage, onNextPage);
    public static QueryExecutor When(this IRequestConfigurable builder, Func<IntegratorContext, JToken, bool> hasNextPage, Action<IntegratorContext, JToken> onNextPage) => builder.AddResponseHandler(hasNextPage, onNextPage);
    public static QueryExecutor ExtractDatasetUsing(this IRequestConfigurable builder, Func<IntegratorContext, JToken, bool> hasNextPage, Action<IntegratorContext, JToken> onNextPage) => builder.AddResponseHandler(hasNextPage, onNextPage);
    public static QueryExecutor While(this IRequestConfigurable builder, Func<IntegratorContext, JToken, bool> hasNextPage, Action<IntegratorContext, JToken> onNextPage) => builder.AddResponseHandler(hasNextPage, onNextPage);
    public static QueryExecutor WithPageParsingLogic(this IRequestConfigurable builder, Func<IntegratorContext, JToken, bool> hasNextPage, Action<IntegratorContext, JToken> onNextPage) => builder.AddResponseHandler(hasNextPage, onNextPage);
    public static QueryExecutor ConfigurePaging(this IRequestConfigurable builder, Func<IntegratorContext, JToken, bool> hasNextPage, Action<IntegratorContext, JToken> onNextPage) => builder.AddResponseHandler(hasNextPage, onNextPage);
    public static QueryExecutor UsingPaging(this IRequestConfigurable builder, Func<IntegratorContext, JToken, bool> hasNextPage, Action<IntegratorContext, JToken> onNextPage) => builder.AddResponseHandler(hasNextPage, onNextPage);
    public static QueryExecutor NextReferenceCheckedWith(this IRequestConfigurable builder, Func<IntegratorContext, JToken, bool> hasNextPage, Action<IntegratorContext, JToken> onNextPage) => builder.AddResponseHandler(hasNextPage, onNextPage);

    public static QueryExecutor WithoutPaging(this IRequestConfigurable builder) => builder.CreatePipeline();
}
