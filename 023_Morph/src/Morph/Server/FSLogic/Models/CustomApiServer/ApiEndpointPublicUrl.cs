using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// The URL clients call an endpoint at, whether it is not complete (built on a fallback server
    /// name, or the path did not parse), and the route parameters the path holds.
    /// </summary>
    [Serializable]
    public sealed class ApiEndpointPublicUrl
    {
        public ApiEndpointPublicUrl(string fullUrl, bool urlNotComplete, IEnumerable<string> routeParameters)
        {
            this.FullUrl = fullUrl;
            this.UrlNotComplete = urlNotComplete;
            this.RouteParameters = (routeParameters ?? Array.Empty<string>()).ToArray();
        }

        public string FullUrl { get; }

        public bool UrlNotComplete { get; }

        public string[] RouteParameters { get; }
    }
}
