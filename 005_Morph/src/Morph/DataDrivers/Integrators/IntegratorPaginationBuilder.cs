using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.Integrators
{
    /// <summary>
    /// Collects the items of every page a <see cref="QueryExecutor"/> requests: each response is read into a page of
    /// items, and paging ends when the executor finds no next page, when a page reads as nothing, or when the stop
    /// condition holds for a page.
    /// </summary>
    internal sealed class IntegratorPaginationBuilder<TItem, TPage> where TPage : IEnumerable<TItem>
    {
        private readonly QueryExecutor executor;
        private Func<JToken, TPage> readPage;
        private Func<IntegratorContext, TPage, JToken, bool> stop = (context, page, response) => false;

        public IntegratorPaginationBuilder(QueryExecutor executor)
        {
            this.executor = executor ?? throw new ArgumentNullException(nameof(executor));
        }

        /// <summary>How a page's response is read into its items.</summary>
        public IntegratorPaginationBuilder<TItem, TPage> ProcessResponse(Func<JToken, TPage> readPage)
        {
            this.readPage = readPage;
            return this;
        }

        /// <summary>The condition that ends paging after a page.</summary>
        public IntegratorPaginationBuilder<TItem, TPage> ContinueUntil(Func<IntegratorContext, TPage, JToken, bool> stop)
        {
            this.stop = stop;
            return this;
        }

        /// <summary>
        /// Requests the pages from a new set of query arguments and gives their items in page order; the next page
        /// starts from the state <paramref name="startState"/> reads off the context once the executor's next-page
        /// step has run (no state, no next page).
        /// </summary>
        public async Task<List<TItem>> UpdateStartStateTo(Func<IntegratorContext, string> startState)
        {
            var items = new List<TItem>();
            await executor.GetPagesAsync(new QueryArgs(), (context, response) =>
            {
                TPage page = readPage(response);
                if (page == null)
                    return false;
                items.AddRange(page);
                return !stop(context, page, response) && !string.IsNullOrEmpty(startState(context));
            }, CancellationToken.None);
            return items;
        }
    }
}
