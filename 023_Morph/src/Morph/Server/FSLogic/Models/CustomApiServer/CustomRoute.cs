using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// A parsed endpoint path: its lookup regex, the path and the map from regex group names to
    /// the parameter names the user wrote.
    /// </summary>
    [Serializable]
    public sealed class CustomRoute
    {
        public CustomRoute(Regex routeRegex, string urlPath, IReadOnlyDictionary<string, string> parametersMap)
        {
            this.RouteRegex = routeRegex;
            this.UrlPath = urlPath;
            this.ParametersMap = parametersMap;
        }

        public Regex RouteRegex { get; }

        public string UrlPath { get; }

        public IReadOnlyDictionary<string, string> ParametersMap { get; }

        /// <summary>
        /// The parameter names the user wrote in the path, in the order of the map.
        /// </summary>
        public IEnumerable<string> GetParameters() => this.ParametersMap.Values;

        /// <summary>
        /// The path parameters as bindings from a URL path segment.
        /// </summary>
        public ParameterBinding[] ParametersAsBindingSources =>
            System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(this.ParametersMap.Values,
                x => new ParameterBinding(x, ParameterBindingSource.UrlPathSegmentParameter)));
    }
}
