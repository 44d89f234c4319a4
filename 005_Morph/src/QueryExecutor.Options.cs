using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.Common.Uri;
using Morph.DataDrivers.Integrators;

internal sealed partial class QueryExecutor
{
    /// <summary>
    /// Starts the query parameters of a paged request (<see cref="GetRequest(QueryOptions)"/>).
    /// </summary>
    public static QueryOptions DigOptions() => new QueryOptions();

    /// <summary>
    /// A paged GET request whose query string (the parameters of <paramref name="options"/>, read when the
    /// request is executed) is handed to the URL factory as the Endpoint query argument.
    /// </summary>
    public PagedRequest GetRequest(QueryOptions options) => new PagedRequest(this, options);

    /// <summary>
    /// A paged request of a <see cref="QueryExecutor"/>: executing it requests every page, the way
    /// <see cref="GetEntitiesAsync{TEntity}"/> does, and gives each page's whole response.
    /// </summary>
    public sealed class PagedRequest
    {
        private readonly QueryExecutor executor;
        private readonly QueryOptions options;

        public PagedRequest(QueryExecutor executor, QueryOptions options)
        {
            this.executor = executor;
            this.options = options ?? new QueryOptions();
        }

        /// <summary>The responses of all pages, in page order, each read as <typeparamref name="TResponse"/>.</summary>
        public Task<IList<TResponse>> Execute<TResponse>(CancellationToken token)
        {
            var queryArgs = new QueryArgs((QueryArg.Endpoint, options.ToQueryString()));
            return executor.GetEntitiesAsync<TResponse>(null, queryArgs, FilterArgs.None, token);
        }
    }
}
