/*
 * Resolves an incoming request's method and relative URL to a single configured endpoint handler,
 * or to a typed error. FindActiveEndpoints tries the URL against each endpoint that is in the
 * Configured state. FindMatch then filters the URL matches by method and breaks ties by keeping
 * those with the fewest matched parameters. It picks the handler whose binding has exactly the
 * requested method and requires that the endpoint still has a project path. The error results
 * separate no URL match, ambiguity, method not allowed, method missing and unsupported duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.BusinessLogic.Services.CustomRouting;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

public class CustomApiServerEndpointMatchFinder : ICustomApiServerEndpointMatchFinder
{
    public CustomRouteMatchResult FindMatch(
        ApiServerEndpointsCollection endpointsCollection,
        string httpMethod,
        string relativeUrl)
    {
        if (httpMethod == null)
        {
            throw new ArgumentNullException(nameof(httpMethod));
        }

        if (relativeUrl == null)
        {
            throw new ArgumentNullException(nameof(relativeUrl));
        }

        var unfiltered = FindActiveEndpoints(endpointsCollection, relativeUrl);
        if (unfiltered.Length == 0)
        {
            return Error(new CustomRouteMatchError.EndpointNotFound());
        }

        // Only endpoints whose known methods include the request method stay in the candidate
        // list.
        var matchedByMethod = unfiltered.Where(s => s.EndpointModel.KnownHttpMethods.Contains(httpMethod)).ToArray();

        if (matchedByMethod.Length >= 2)
        {
            // summary: Drop endpoints with most matched parameters

            var matchedParams = matchedByMethod.Select(x => x.MatchedParameters.ParametersMatch.Count).ToArray();
            // A minimum scan over the matched-parameter counts. For example, counts [2, 1, 1] keep
            // the last two candidates, which stays ambiguous. Counts [2, 0] keep only the second
            // candidate.
            var minMatchedCount = matchedParams[0];

            for (int i = 1; i < matchedParams.Length; i++)
            {
                if (matchedParams[i] < minMatchedCount)
                {
                    minMatchedCount = matchedParams[i];
                }
            }

            matchedByMethod = matchedByMethod.Where(x => x.MatchedParameters.ParametersMatch.Count == minMatchedCount).ToArray();
        }

        if (matchedByMethod.Length >= 2)
        {
            // The error lists every URL match, not only the tied candidates.
            return Error(new CustomRouteMatchError.FoundMultipleEndpoints(unfiltered));
        }

        if (matchedByMethod.Length == 1)
        {
            var routed = matchedByMethod.First();
            // Handlers are compared by exact, case-sensitive string equality on the method.
            var usableHandlers = routed.EndpointModel.ApiMethodHandlers.Where(x => x.HttpMethodBinding.HttpMethod == httpMethod).ToArray();
            if (usableHandlers.Length > 1)
            {
                return Error(new CustomRouteMatchError.NotSupportedMode("Multiple http handlers with the same http method are not supported"));
            }

            // Here I check if the endpoint project was deleted or move to trash, but the API definition is still there
            if (routed.EndpointModel.FullProjectPath.IsNone())
            {
                return Error(new CustomRouteMatchError.MethodNotConfigured(routed.ApiServerEndpoint.Configuration.Definition));
            }

            // Reading Value is valid here because the None case returned just above.
            var projectPath = routed.EndpointModel.FullProjectPath.Value;
            return new CustomRouteMatchResult.FoundSingleEndpoint(new ApiServerRoutedEndpoint(usableHandlers[0], routed.MatchedParameters, projectPath, routed.ApiServerEndpoint.Configuration.Definition));
        }

        // At this point no candidate supports the method. If several endpoints matched the URL, no
        // single definition can be named, so the option is None.
        if (unfiltered.Length >= 2)
        {
            if (matchedByMethod.Length == 0)
            {
                return Error(new CustomRouteMatchError.MethodNotFound(httpMethod, Microsoft.FSharp.Core.FSharpOption<ApiServerEndpointDefinition>.None));
            }

            // here I list the endpoints URLs are matched to allow the admin to fix an abnormal situation
            return Error(new CustomRouteMatchError.FoundMultipleEndpoints(unfiltered));
        }

        // Exactly one endpoint matched the URL but does not know the method. If it has handlers,
        // the result is MethodNotAllowed with its known methods, such as DELETE sent to an
        // endpoint serving GET and POST. If it has no handlers, the result is MethodNotFound.
        var matched = unfiltered.First();
        if (matched.EndpointModel.ApiMethodHandlers.Length != 0)
        {
            return Error(new CustomRouteMatchError.MethodNotAllowed(
                httpMethod,
                matched.EndpointModel.KnownHttpMethods,
                matched.ApiServerEndpoint.Configuration.Definition));
        }

        return Error(new CustomRouteMatchError.MethodNotFound(httpMethod,
            matched.ApiServerEndpoint.Configuration.Definition.SomeIfNotNull()));
    }

    private static CustomRouteMatchResult Error(CustomRouteMatchError error)
    {
        return new CustomRouteMatchResult.MatchError(error);
    }

    /// <summary>
    /// Keeps the collection's order. Endpoints in any state other than Configured never match.
    /// </summary>
    private ApiServerEndpointMatch[] FindActiveEndpoints(
        ApiServerEndpointsCollection serverEndpointsCollection,
        string relativeUrl)
    {
        var found = new LinkedList<ApiServerEndpointMatch>();

        for (int i = 0; i < serverEndpointsCollection.Items.Length; i++)
        {
            var endpoint = serverEndpointsCollection.Items[i];

            if (endpoint.EndpointState is CustomApiEndpointState.Configured { compiledModel: var compiledModel } &&
                compiledModel.CustomEndpointRoute.TryMatch(relativeUrl, out var matchResult))
            {
                found.AddLast(new ApiServerEndpointMatch(endpoint, matchResult, compiledModel));
            }
        }

        return found.ToArray();
    }
}
