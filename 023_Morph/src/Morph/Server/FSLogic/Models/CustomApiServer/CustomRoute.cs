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
    }
}
