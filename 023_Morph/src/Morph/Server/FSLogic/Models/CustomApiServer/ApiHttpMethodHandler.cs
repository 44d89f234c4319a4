using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// What an endpoint method takes from a request, worked out once when the endpoint is compiled:
    /// query parameter and header names mapped to workflow parameter names, the custom values, and
    /// the workflow parameters that receive the body, client IP, URL, method and caller identity.
    /// </summary>
    [Serializable]
    public sealed class PreCompiledHttpParseTokens
    {
        public PreCompiledHttpParseTokens(
            Dictionary<string, string> queryParametersMap,
            Dictionary<string, string> headerParametersMap,
            ApiHandlerBoundParameter[] customValues,
            FSharpOption<string> requestIpParameterName,
            FSharpOption<string> requestBodyParameterName,
            FSharpOption<string> requestUrlParameterName,
            FSharpOption<string> requestHttpMethodParameterName,
            FSharpOption<string> credentialIdentityParameterName)
        {
            this.QueryParametersMap = queryParametersMap ?? throw new ArgumentNullException(nameof(queryParametersMap));
            this.HeaderParametersMap = headerParametersMap ?? throw new ArgumentNullException(nameof(headerParametersMap));
            this.CustomValues = customValues ?? throw new ArgumentNullException(nameof(customValues));
            this.RequestIpParameterName = requestIpParameterName;
            this.RequestBodyParameterName = requestBodyParameterName;
            this.RequestUrlParameterName = requestUrlParameterName;
            this.RequestHttpMethodParameterName = requestHttpMethodParameterName;
            this.CredentialIdentityParameterName = credentialIdentityParameterName;
        }

        public static PreCompiledHttpParseTokens Empty() =>
            new PreCompiledHttpParseTokens(
                new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
                new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
                Array.Empty<ApiHandlerBoundParameter>(),
                FSharpOption<string>.None,
                FSharpOption<string>.None,
                FSharpOption<string>.None,
                FSharpOption<string>.None,
                FSharpOption<string>.None);

        public Dictionary<string, string> QueryParametersMap { get; }

        public Dictionary<string, string> HeaderParametersMap { get; }

        /// <summary>
        /// No binding marks a header or query parameter as required, so these stay empty.
        /// </summary>
        public string[] RequiredHeaders { get; } = Array.Empty<string>();

        public string[] RequiredQueryParams { get; } = Array.Empty<string>();

        public ApiHandlerBoundParameter[] CustomValues { get; }

        public FSharpOption<string> RequestIpParameterName { get; }

        public FSharpOption<string> RequestBodyParameterName { get; }

        public FSharpOption<string> RequestUrlParameterName { get; }

        public FSharpOption<string> RequestHttpMethodParameterName { get; }

        public FSharpOption<string> CredentialIdentityParameterName { get; }
    }

    /// <summary>
    /// A compiled endpoint method: the binding it came from, the route of the method's URL, its
    /// parse tokens and how its response is processed.
    /// </summary>
    [Serializable]
    public sealed class ApiHttpMethodHandler
    {
        public ApiHttpMethodHandler(
            ApiServerEndpointDefinition endpointDefinition,
            HttpActionMethodBindingConfiguration httpMethodBinding,
            CustomRoute methodRoute,
            PreCompiledHttpParseTokens preCompiledHttpParseTokens,
            ResponseProcessingOptions responseProcessingOptions)
        {
            this.EndpointDefinition = endpointDefinition ?? throw new ArgumentNullException(nameof(endpointDefinition));
            this.HttpMethodBinding = httpMethodBinding ?? throw new ArgumentNullException(nameof(httpMethodBinding));
            this.MethodRoute = methodRoute ?? throw new ArgumentNullException(nameof(methodRoute));
            this.PreCompiledHttpParseTokens = preCompiledHttpParseTokens ?? throw new ArgumentNullException(nameof(preCompiledHttpParseTokens));
            this.ResponseProcessingOptions = responseProcessingOptions ?? throw new ArgumentNullException(nameof(responseProcessingOptions));
        }

        public ApiServerEndpointDefinition EndpointDefinition { get; }

        public HttpActionMethodBindingConfiguration HttpMethodBinding { get; }

        public CustomRoute MethodRoute { get; }

        public PreCompiledHttpParseTokens PreCompiledHttpParseTokens { get; }

        public ResponseProcessingOptions ResponseProcessingOptions { get; }

        /// <summary>
        /// The method with the route's lookup pattern, whose group names do not depend on the
        /// parameter names and which matches without regard to case: two handlers with the same
        /// value answer the same requests.
        /// </summary>
        public string NormalizedUniqHttpMethodAndRoute =>
            this.HttpMethodBinding.HttpMethod + " " + this.MethodRoute.RouteRegex.ToString().ToLowerInvariant();
    }
}
