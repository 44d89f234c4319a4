using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.Common.Uri;
using Morph.DataDrivers.Integrators;

internal sealed partial class QueryExecutor
{
    /// <summary>
    /// A list request at <paramref name="endpoint"/> (handed to the URL factory as the Endpoint query argument) whose
    /// entities are the elements of each page's "data" array, the shape of the Qlik Cloud REST API's lists
    /// (<c>{ "data": [ ... ], "links": { "next": { "href": ... } } }</c>); the paging check configured on the
    /// executor follows the further pages.
    /// </summary>
    public EntityRequest<TEntity> For<TEntity>(string endpoint) => new EntityRequest<TEntity>(this, endpoint);

    /// <summary>A list request of a <see cref="QueryExecutor"/> (<see cref="For{TEntity}"/>).</summary>
    public sealed class EntityRequest<TEntity>
    {
        private readonly QueryExecutor executor;
        private readonly string endpoint;

        public EntityRequest(QueryExecutor executor, string endpoint)
        {
            this.executor = executor;
            this.endpoint = endpoint;
        }

        /// <summary>
        /// Requests every page and gives the entities of all pages in order. The requests go through the executor's
        /// own request service (the one it was created with; callers pass that same service).
        /// </summary>
        public Task<IList<TEntity>> ExecuteGet(IntegratorRequestService requestService, CancellationToken token)
        {
            var queryArgs = new QueryArgs((QueryArg.Endpoint, endpoint));
            return executor.GetEntitiesAsync<TEntity>("data[*]", queryArgs, FilterArgs.None, token);
        }
    }
}
