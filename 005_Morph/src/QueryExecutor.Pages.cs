using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.Integrators;
using Newtonsoft.Json.Linq;

internal sealed partial class QueryExecutor
{
    /// <summary>
    /// Requests the pages one by one as <see cref="GetEntitiesAsync{TEntity}"/> does and hands each response to
    /// <paramref name="onPage"/> (after the next-page step has run on the context); stops after the page it answers
    /// false to, or when the paging check finds no next page.
    /// </summary>
    public async Task GetPagesAsync(QueryArgs queryArgs, Func<IntegratorContext, JToken, bool> onPage, CancellationToken cancellation)
    {
        var context = new IntegratorContext(queryArgs, FilterArgs.None, urlFactory);
        bool next;
        do
        {
            cancellation.ThrowIfCancellationRequested();
            JToken response = await requestService.GetRequest(context).ExecuteGetJToken(cancellation);
            next = hasNextPage(context, response);
            if (next)
                onNextPage(context, response);
            if (!onPage(context, response))
                break;
        }
        while (next);
    }
}
