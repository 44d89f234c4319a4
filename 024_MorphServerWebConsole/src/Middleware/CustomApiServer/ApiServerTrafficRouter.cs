/*
 * Routes matched custom API server traffic to one fixed request delegate, acting both as route
 * handler and as router.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using System.Threading.Tasks;


namespace Morph.Server.WebConsole.Middleware.CustomApiServer
{
    public class ApiServerTrafficRouter : IRouteHandler, IRouter
    {
        private readonly RequestDelegate _requestDelegate;
        public ApiServerTrafficRouter(RequestDelegate requestDelegate)
        {
            _requestDelegate = requestDelegate;
        }


        public RequestDelegate GetRequestHandler(HttpContext httpContext, RouteData routeData)
        {
            return _requestDelegate;
        }

        public VirtualPathData GetVirtualPath(VirtualPathContext context)
        {
            // Null tells routing that this router cannot generate URLs.
            return null;
        }

        public Task RouteAsync(RouteContext context)
        {
            // Setting Handler marks every context that reaches this router as matched, with no
            // check of the path.
            context.Handler = _requestDelegate;
            return Task.CompletedTask;
        }
    }
}
