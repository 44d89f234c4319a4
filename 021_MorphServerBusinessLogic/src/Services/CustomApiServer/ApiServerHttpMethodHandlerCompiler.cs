/*
 * Turns one configured HTTP method binding of an API endpoint into an ApiHttpMethodHandler.
 * BuildHandler checks its inputs and the method's casing, then calls CompileHttpMethod.
 * CompileHttpMethod joins the endpoint URL path with the binding's sub-segment, parses the result
 * through the injected route parser, checks that parameter names don't collide, and precompiles
 * the parameter bindings into lookup tokens. A HEAD binding is never compiled from its own
 * settings: the endpoint's GET binding is cloned with HEAD as its method. Failures surface as
 * ApiServerHttpMethodHandlerCompilationException or as the exception carried by the route parser's
 * error result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.CustomRouting;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

public class ApiServerHttpMethodHandlerCompiler : IApiServerHttpMethodHandlerCompiler
{
    private readonly ICustomApiRouteParser _customApiRouteParser;

    public ApiServerHttpMethodHandlerCompiler(
        ICustomApiRouteParser customApiRouteParser)
    {
        _customApiRouteParser = customApiRouteParser;
    }

    public ApiHttpMethodHandler BuildHandler(ApiServerEndpointConfiguration endpointConfiguration, HttpActionMethodBindingConfiguration methodBindingConfiguration)
    {
        if (endpointConfiguration == null)
        {
            throw new ArgumentNullException(nameof(endpointConfiguration));
        }

        if (methodBindingConfiguration == null)
        {
            throw new ArgumentNullException(nameof(methodBindingConfiguration));
        }

        // A value such as "get" or " GET" is rejected here, before any route parsing. A null
        // method passes this check.
        EnsureHttpMethodInUpperCase(methodBindingConfiguration.HttpMethod);

        if (ApiHttpMethods.IsHead(methodBindingConfiguration.HttpMethod))
        {
            // The HEAD binding's own sub-segment and parameters are ignored. The first GET binding
            // in the endpoint's handler methods supplies them, so with several GET bindings the
            // earliest one wins.
            var getMethodConfiguration = endpointConfiguration.Handler.Methods.FirstOrDefault(x => ApiHttpMethods.IsGet(x.HttpMethod));
            if (getMethodConfiguration is null)
            {
                throw new ApiServerHttpMethodHandlerCompilationException(
                    $"To use the HTTP method 'HEAD', you must also configure the 'GET' handler.",
                    "HEAD");
            }

            // The clone reports HEAD as its method, so the route and tokens come from the GET
            // configuration while the response options built later see HEAD.
            return CompileHttpMethod(endpointConfiguration.Definition, getMethodConfiguration.CloneWithHttpMethodOverride("HEAD"));
        }

        return CompileHttpMethod(endpointConfiguration.Definition, methodBindingConfiguration);
    }

    private void EnsureHttpMethodInUpperCase(string httpMethod)
    {
        if (httpMethod == null)
        {
            return;
        }

        // Comparing against an upper-cased, trimmed copy catches lowercase letters and surrounding
        // whitespace in one test. For example, "Post" differs from "POST" and "GET " differs from
        // "GET". Because ToUpperInvariant is used, the result does not depend on the current
        // culture.
        var isAnyLc = httpMethod != httpMethod.ToUpperInvariant().Trim();
        if (isAnyLc)
        {
            throw new ApiServerHttpMethodHandlerCompilationException(
                $"HttpMethod '{httpMethod}' must be in upper case and trimmed",
                httpMethod);
        }
    }

    private ApiHttpMethodHandler CompileHttpMethod(ApiServerEndpointDefinition endpointDefinition, HttpActionMethodBindingConfiguration method)
    {
        // For example, UrlPath "/orders/" with sub-segment "/{id}" becomes "orders/{id}" before
        // parsing.
        var httpMethodUrlPath = ComposeUrlSegment(endpointDefinition.UrlPath, method.UrlSubSegment);
        var matchingRoute = _customApiRouteParser.Parse(httpMethodUrlPath, false);

        switch (matchingRoute)
        {
            case CustomRouteParseResult.Ok ok:
                // The name check runs only after a successful parse, because route parameters are
                // read from the parsed route.
                EnsureParameterNamesUniq(method, ok.route);
                // The flag is false for HEAD and true for every other method.
                var onSuccess = new ResponseProcessingOptions(!ApiHttpMethods.IsHead(method.HttpMethod));
                var tokens = BuildTokens(method);
                return new ApiHttpMethodHandler(endpointDefinition, method, ok.route, tokens, onSuccess);
            case CustomRouteParseResult.Error err:
                // This rethrows the exception object that the parser put in its error result.
                throw err.ex;
            default:
                // Reached for any parse result that is neither Ok nor Error.
                throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Sorts each parameter binding by its source. Query and header bindings become maps from query
    /// or header name to parameter name, and custom values are collected with their fixed values.
    /// Body, IP, URL, method and credential-identity bindings each fill a single F# option, which
    /// stays None when no binding uses that source.
    /// </summary>
    private PreCompiledHttpParseTokens BuildTokens(HttpActionMethodBindingConfiguration actionMethodBindingConfiguration)
    {
        // Keys ignore case, so query names "Id" and "id" share one entry. A later binding with the
        // same key overwrites the earlier one.
        var urlParameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var headerParameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var staticCustomValues = new List<ApiHandlerBoundParameter>();
        var requestIpParameter = Microsoft.FSharp.Core.FSharpOption<string>.None;
        var requestBodyParameter = Microsoft.FSharp.Core.FSharpOption<string>.None;
        var requestUrlParameter = Microsoft.FSharp.Core.FSharpOption<string>.None;
        var requestHttpMethodParameter = Microsoft.FSharp.Core.FSharpOption<string>.None;
        var credentialIdentityParameter = Microsoft.FSharp.Core.FSharpOption<string>.None;

        foreach (var parameterBinding in actionMethodBindingConfiguration.ParameterBindings)
        {
            switch (parameterBinding.BindingSource)
            {
                case ParameterBindingSource.UrlQueryParameter p:
                    urlParameters[p.queryParameterName] = parameterBinding.ParameterName;
                    break;
                case ParameterBindingSource.RequestHeader p:
                    headerParameters[p.headerName] = parameterBinding.ParameterName;
                    break;
                case ParameterBindingSource.CustomValue p:
                    staticCustomValues.Add(new ApiHandlerBoundParameter(parameterBinding.ParameterName, p.value, parameterBinding.BindingSource));
                    break;
                default:
                    if (parameterBinding.BindingSource.IsRequestBody)
                    {
                        // Each single-value source keeps one name: if several bindings use the
                        // same source, the last one processed wins.
                        requestBodyParameter = parameterBinding.ParameterName.SomeIfNotNullOrEmptyString();
                    }
                    else if (parameterBinding.BindingSource.IsRequestIp)
                    {
                        requestIpParameter = parameterBinding.ParameterName.SomeIfNotNullOrEmptyString();
                    }
                    else if (parameterBinding.BindingSource.IsRequestUrl)
                    {
                        requestUrlParameter = parameterBinding.ParameterName.SomeIfNotNullOrEmptyString();
                    }
                    else if (parameterBinding.BindingSource.IsRequestHttpMethod)
                    {
                        requestHttpMethodParameter = parameterBinding.ParameterName.SomeIfNotNullOrEmptyString();
                    }
                    else if (parameterBinding.BindingSource.IsCredentialIdentity)
                    {
                        credentialIdentityParameter = parameterBinding.ParameterName.SomeIfNotNullOrEmptyString();
                    }
                    else
                    {
                        // Any binding source not matched by the cases above stops compilation.
                        throw new NotSupportedException("Not supported token type in PreCompiledHttpParseTokens");
                    }

                    break;
            }
        }

        var tokens = new PreCompiledHttpParseTokens(
            urlParameters,
            headerParameters,
            staticCustomValues.ToArray(),
            requestIpParameter,
            requestBodyParameter,
            requestUrlParameter,
            requestHttpMethodParameter,
            credentialIdentityParameter
        );

        return tokens;
    }

    /// <summary>
    /// Uses one HashSet across both loops, so a binding name that equals a route parameter is
    /// caught in the second loop. The set's default comparer is case-sensitive, unlike the token
    /// dictionaries, so "Id" and "id" count as different names. Null names are skipped.
    /// </summary>
    private static void EnsureParameterNamesUniq(HttpActionMethodBindingConfiguration actionMethodBindingConfiguration, CustomRoute customRoute)
    {
        if (actionMethodBindingConfiguration == null)
        {
            throw new ArgumentNullException(nameof(actionMethodBindingConfiguration));
        }

        if (customRoute == null)
        {
            throw new ArgumentNullException(nameof(customRoute));
        }

        var addedParameters = new HashSet<string>();
        {
            foreach (var parameterBinding in actionMethodBindingConfiguration.ParameterBindings)
            {
                if (parameterBinding.ParameterName != null && addedParameters.Add(parameterBinding.ParameterName) == false)
                {
                    throw new ApiServerHttpMethodHandlerCompilationException(
                        $"Parameter names must be unique. Parameter '{parameterBinding.ParameterName}' is already assigned for the HTTP {actionMethodBindingConfiguration.HttpMethod} method.",
                        actionMethodBindingConfiguration.HttpMethod);
                }
            }
        }

        {
            // For example, route "orders/{id}" together with a binding named "id" throws here.
            foreach (var parameter in customRoute.GetParameters())
            {
                if (parameter != null && addedParameters.Add(parameter) == false)
                {
                    throw new ApiServerHttpMethodHandlerCompilationException(
                        $"Parameter names must be unique. Parameter '{parameter}' is already assigned as a route parameter for the HTTP {actionMethodBindingConfiguration.HttpMethod} method.",
                        actionMethodBindingConfiguration.HttpMethod);
                }
            }
        }
    }

    /// <summary>
    /// Strips leading and trailing slashes from every segment, then joins the segments with one
    /// slash each. A null element throws when the sequence is enumerated by Join.
    /// </summary>
    private string ComposeUrlSegment(params string[] segments)
    {
        if (segments == null)
        {
            throw new ArgumentNullException(nameof(segments));
        }

        var clean = segments.Select(x => x.Trim('/'));
        return string.Join("/", clean);
    }
}
