using System;
using System.Collections.Generic;
using System.Linq;
using Morph.DataDrivers.Common.Mapping;

namespace Morph.DataDrivers.Integrators
{
    /// <summary>
    /// One request (or one paged series of requests) to a remote API: its query and filter arguments, the
    /// function that makes its address from them, and the custom headers it carries. Paging changes the
    /// query arguments of the context between pages.
    /// </summary>
    public class IntegratorContext
    {
        /// <summary>Makes the custom headers of a request from its context.</summary>
        public delegate IEnumerable<KeyValuePair<string, string>> CustomHeaderGenerator(IntegratorContext context);

        private readonly Func<IntegratorContext, string> urlFactory;

        public IntegratorContext(QueryArgs queryArgs, FilterArgs filterArgs, Func<IntegratorContext, string> urlFactory)
        {
            QueryArgs = queryArgs ?? throw new ArgumentNullException(nameof(queryArgs));
            FilterArgs = filterArgs ?? FilterArgs.None;
            this.urlFactory = urlFactory ?? throw new ArgumentNullException(nameof(urlFactory));
        }

        /// <summary>A context whose address is fixed.</summary>
        public static IntegratorContext Simple(string url, QueryArgs queryArgs)
        {
            if (url == null)
            {
                throw new ArgumentNullException(nameof(url));
            }
            return new IntegratorContext(queryArgs ?? new QueryArgs(), FilterArgs.None, _ => url);
        }

        /// <summary>A context whose address is fixed and that has no arguments.</summary>
        public static IntegratorContext Simple(string url)
        {
            return Simple(url, new QueryArgs());
        }

        public QueryArgs QueryArgs { get; }

        public FilterArgs FilterArgs { get; }

        /// <summary>Set by the request service before the request is sent.</summary>
        internal CustomHeaderGenerator CustomHeaders { get; set; }

        public QueryArgs GetQueryArgs() => QueryArgs;

        public FilterArgs GetFilterArgs() => FilterArgs;

        /// <summary>The address of the request: the context's, as the command (when there is one) changes it.</summary>
        public string BuildUri(IntegratorCommandObject command)
        {
            var uri = urlFactory(this);
            return command == null ? uri : command.OnAfterUriBuilt(uri);
        }

        /// <summary>The custom headers of the request, each name once with all its values, in the order first given.</summary>
        public IEnumerable<(string key, IEnumerable<string> values)> RenderCustomHeaders()
        {
            if (CustomHeaders == null)
            {
                return Enumerable.Empty<(string, IEnumerable<string>)>();
            }
            return CustomHeaders(this)
                .GroupBy(pair => pair.Key, StringComparer.OrdinalIgnoreCase)
                .Select(group => (group.Key, (IEnumerable<string>)group.Select(pair => pair.Value).ToList()))
                .ToList();
        }
    }
}
