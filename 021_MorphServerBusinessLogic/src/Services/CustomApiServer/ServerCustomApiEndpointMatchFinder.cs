/*
 * Routes an incoming custom API request to a single endpoint and handler of an API module. It
 * first collects configured endpoints whose compiled route matches the URL, then narrows the
 * choice by HTTP method and project path. Each way the lookup can stop is reported as its own
 * CustomRouteMatchResult case, and only a fully resolved route yields FoundSingleEndpoint.
 */
using System;
using System.Linq;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.BusinessLogic.Services.CustomRouting;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public class ServerCustomApiEndpointMatchFinder: IServerCustomApiEndpointMatchFinder
    {
        public ServerCustomApiEndpointMatchFinder()
        {
        }

        public CustomRouteMatchResult FindMatch(ApiServerModule apiServerModule, string httpMethod, string relativeUrl)
        {
            if (httpMethod == null) throw new ArgumentNullException(nameof(httpMethod));
            if (relativeUrl == null) throw new ArgumentNullException(nameof(relativeUrl));

            var apiMatchingEndpoints = FindActiveEndpoints(apiServerModule.Endpoints, relativeUrl);

            if (apiMatchingEndpoints.Length == 0)
            {
                return new CustomRouteMatchResult.EndpointNotFound();
            }

            // Overlapping routes are reported rather than resolved: when two or more endpoints
            // match the URL, no handler is chosen.
            if (apiMatchingEndpoints.Length >= 2)
            {
                return new CustomRouteMatchResult.FoundMultipleEndpoints(apiMatchingEndpoints);
            }

            var apiServerEndpointMatch = apiMatchingEndpoints.First();

            // OPTIONS is compared case-insensitively and checked only after a single URL match, so
            // it skips the handler checks even on endpoints that have no handlers.
            if (string.Equals("OPTIONS", httpMethod, StringComparison.InvariantCultureIgnoreCase))
            {
                return  new CustomRouteMatchResult.ByPassHttpMethod(httpMethod);
            }

            // Methods are compared with ==, an ordinal case-sensitive match, so a request method
            // of get does not match a GET handler.
            var foundProcessingHandler = apiServerEndpointMatch.EndpointModel.ApiMethodHandlers
                .Where(x=>x.HttpMethodBinding.HttpMethod == httpMethod)
                .ToArray();

            if (foundProcessingHandler.Length == 0)
            {
                // For example, a GET to an endpoint with only POST handlers gives MethodNotAllowed
                // with its known methods, while an endpoint with no handlers gives MethodNotFound.
                if (apiServerEndpointMatch.EndpointModel.ApiMethodHandlers.Length > 0)
                {
                    return new CustomRouteMatchResult.MethodNotAllowed(apiServerEndpointMatch.EndpointModel.KnownHttpMethods,
                        apiServerEndpointMatch.ApiServerEndpoint.Configuration.Definition);
                }

                return new CustomRouteMatchResult
                    .MethodNotFound(apiServerEndpointMatch.ApiServerEndpoint.Configuration.Definition);
            }

            if (foundProcessingHandler.Length > 1)
            {
                return new CustomRouteMatchResult.NotSupportedMode("Multiple http handlers with the same http method is not supported");
            }

            // A handler was found, but the endpoint has no project path to run, so no route can be
            // built.
            if (OptionExt.IsNone(apiServerEndpointMatch.EndpointModel.FullProjectPath))
            {
                return new CustomRouteMatchResult.MethodNotConfigured(apiServerEndpointMatch.ApiServerEndpoint.Configuration.Definition);
            }

            var apiServerRoutedEndpoint = new ApiServerRoutedEndpoint(foundProcessingHandler.Single(), apiServerEndpointMatch.MatchedParameters,
                apiServerEndpointMatch.EndpointModel.FullProjectPath.Value, 
                apiServerEndpointMatch.ApiServerEndpoint.Configuration.Definition);

            return new CustomRouteMatchResult.FoundSingleEndpoint(apiServerRoutedEndpoint);
        }

        private ApiServerEndpointMatch[] FindActiveEndpoints(ApiServerEndpointsCollection serverEndpointsCollection, string relativeUrl)
        {
            var matchedEndpoints = new System.Collections.Generic.LinkedList<ApiServerEndpointMatch>();

            for (int i = 0; i < serverEndpointsCollection.Items.Length; i++)
            {
                var serverEndpoint = serverEndpointsCollection.Items[i];
                // Only endpoints in the Configured state carry a compiled model with a route;
                // TryMatch also yields the route parameters that stay with the match.
                if (serverEndpoint.EndpointState is CustomApiEndpointState.Configured configuredState &&
                    configuredState.compiledModel.CustomEndpointRoute.TryMatch(relativeUrl, 
                        out var routedParams) &&
                    serverEndpoint.EndpointState.IsConfigured)
                {
                    var endpointMatch = new ApiServerEndpointMatch(serverEndpoint, routedParams,configuredState.compiledModel);
                    matchedEndpoints.AddLast(endpointMatch);
                }
            }

            // Matches keep the order of the collection's items.
            return matchedEndpoints.ToArray();
        }
    }
}
