/*
 * Builds an absolute URL for a named route by putting the current request's scheme, host and, when
 * present, port in front of the route's relative path.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Text;

namespace Morph.Server.WebConsole.Helper
{
    public class UriRouteBuilder : IUriRouteBuilder
    {
        private readonly IUrlHelper _urlHelper;
        public UriRouteBuilder(IUrlHelper urlHelper)
        {
            _urlHelper = urlHelper;
        }

        public string BuildRouteAbsoluteUri(HttpRequest request, string routeName, object routeData)
        {
         var relativePath = _urlHelper.RouteUrl(routeName, routeData);
            var sb = new StringBuilder();
            sb.Append(request.Scheme);
            sb.Append("://");
            sb.Append(request.Host.Host);
            if (request.Host.Port.HasValue)
            {
                sb.Append(":");
                sb.Append(request.Host.Port.Value);
            }

            sb.Append(relativePath);
            return sb.ToString();
        }
    }
}
