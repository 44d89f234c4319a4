/*
 * Classifies an OData request and finds its endpoint. Only GET is accepted. The normalized URL
 * segment is then sorted into one of three cases: a metadata request, a service-document request
 * when it is empty, or entity data for a matching enabled endpoint. Each case stores its kind, and
 * the entity case also stores the endpoint on the context, for ODataEndpointExecutionMiddleware. A
 * wrong method or an unknown path returns an error result, which ends the pipeline.
 */
namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiMiddleware
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
    using Morph.Server.FSLogic.Models.CustomApiServer;
    using Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters;

    public class ODataRoutingMiddleware:ICustomApiServerMiddleware
    {
        /// <summary>
        /// Only the first entry is compared with the request method below. The whole array goes
        /// into the method-not-allowed result.
        /// </summary>
        private static readonly string[] AllowedMethods = new[] { "GET" };

        public int Order => CustomApiServerMiddlewareOrder.ODataRoutingMiddleware;

        public Task<object> ProcessRequestAsync(ApiServerContext context, CancellationToken cancellationToken)
        {
            // The comparison ignores case, so "get" passes while HEAD and OPTIONS are rejected.
            // For example, a POST gets the error message "HTTP method POST is not allowed for
            // OData endpoints".
            if (!string.Equals(context.AdaptedHttpRequest.Method, AllowedMethods[0], StringComparison.OrdinalIgnoreCase))
            {
                return Task.FromResult<object>(
                    MethodNotAllowedMatchHandler.ErrorResult(AllowedMethods, "HTTP method " + context.AdaptedHttpRequest.Method + " is not allowed for OData endpoints"));
            }

            var normalized = ODataEndpointManagementService.NormalizeUrlPath(context.UrlSegment);

            // "$metadata" is checked before the empty case and before the endpoint lookup, so no
            // endpoint path can hide it. "$METADATA" matches too.
            if (string.Equals(normalized, "$metadata", StringComparison.OrdinalIgnoreCase))
            {
                context.SetODataRequestKind(ODataRequestKind.Metadata);
                return Task.FromResult<object>(context);
            }

            // An empty or null normalized path means the service root, which is answered with the
            // service document.
            if (string.IsNullOrEmpty(normalized))
            {
                context.SetODataRequestKind(ODataRequestKind.ServiceDocument);
                return Task.FromResult<object>(context);
            }

            // Disabled endpoints are skipped. Leading slashes are removed from each configured
            // UrlPath and the rest is compared with the normalized path, ignoring case, so
            // "/Orders" matches "orders". If several endpoints match, the first one in the
            // collection wins. A null UrlPath becomes "" and cannot match, because an empty path
            // was already handled.
            var endpoint = context.ODataEndpointsCollection.Items.FirstOrDefault(e => e.IsEnabled &&
                                                                                      string.Equals((e.Configuration.Definition.UrlPath ?? "").TrimStart('/'), normalized, StringComparison.OrdinalIgnoreCase));

            if (endpoint == null)
            {
                // An unknown or disabled path gets a 404 with the code "NOTFOUND" and no extra
                // headers.
                return Task.FromResult<object>(
                    new ErrorActionResult(
                        new ApiServerConfigurationErrorResponseData("NOTFOUND", "OData endpoint not found"),
                        404,
                        new System.Collections.Generic.Dictionary<string, string>()));
            }

            // The endpoint and the kind are set together, which is what the entity-data case in
            // the execution step depends on.
            context.SetRoutedODataEndpoint(endpoint);
            context.SetODataRequestKind(ODataRequestKind.EntityData);
            // The definition is recorded for the transaction details only after a match, so
            // requests for metadata, the service document, unknown paths or wrong methods record
            // none.
            context.ApiServerTransactionDetailsBuilder.SetPossibleODataDefinition(Microsoft.FSharp.Core.FSharpOption<ODataEndpointDefinition>.Some(endpoint.Configuration.Definition));

            return Task.FromResult<object>(context);
        }

        public Task BypassRequestAsync(ApiServerContext apiServerContext, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
