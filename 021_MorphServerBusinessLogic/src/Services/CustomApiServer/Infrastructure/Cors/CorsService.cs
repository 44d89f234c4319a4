using System;
using System.Collections.Generic;
using System.Linq;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.Infrastructure.Cors
{
    /// <summary>
    /// The names the cross-origin request rules use.
    /// </summary>
    public static class CorsConstants
    {
        public const string PreflightHttpMethod = "OPTIONS";
        public const string Origin = "Origin";
        public const string AnyOrigin = "*";
        public const string AccessControlRequestMethod = "Access-Control-Request-Method";
        public const string AccessControlRequestHeaders = "Access-Control-Request-Headers";
        public const string AccessControlAllowOrigin = "Access-Control-Allow-Origin";
        public const string AccessControlAllowCredentials = "Access-Control-Allow-Credentials";
        public const string AccessControlAllowMethods = "Access-Control-Allow-Methods";
        public const string AccessControlAllowHeaders = "Access-Control-Allow-Headers";
        public const string AccessControlExposeHeaders = "Access-Control-Expose-Headers";
        public const string AccessControlMaxAge = "Access-Control-Max-Age";
    }

    /// <summary>
    /// What a policy grants a cross-origin request: the origin to echo (none when the origin is
    /// refused), and for a preflight the methods, headers and cache time, else the headers the
    /// script may read.
    /// </summary>
    public class CorsResult
    {
        public bool IsPreflightRequest { get; set; }

        public string AllowedOrigin { get; set; }

        public bool VaryByOrigin { get; set; }

        public bool SupportsCredentials { get; set; }

        public IList<string> AllowedMethods { get; } = new List<string>();

        public IList<string> AllowedHeaders { get; } = new List<string>();

        public IList<string> AllowedExposedHeaders { get; } = new List<string>();

        public TimeSpan? PreflightMaxAge { get; set; }
    }

    /// <summary>
    /// Evaluates a cross-origin request against a policy and writes the granted access headers. A
    /// refused origin, method or header gets no access headers, so the browser blocks the call.
    /// </summary>
    public class CorsService : ICorsService
    {
        public CorsResult EvaluatePolicy(ApiServerContext context, CorsPolicy policy)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (policy == null) throw new ArgumentNullException(nameof(policy));

            var headers = context.AdaptedHttpRequest.Headers;
            var origin = headers.GetValueOrEmptyString(CorsConstants.Origin).ToString();
            var requestMethod = headers.GetValueOrEmptyString(CorsConstants.AccessControlRequestMethod).ToString();
            var result = new CorsResult
            {
                IsPreflightRequest = string.Equals(context.AdaptedHttpRequest.Method, CorsConstants.PreflightHttpMethod, StringComparison.OrdinalIgnoreCase)
                                     && !string.IsNullOrEmpty(requestMethod),
                SupportsCredentials = policy.SupportsCredentials,
            };

            if (string.IsNullOrEmpty(origin) || !(policy.AllowAnyOrigin || policy.IsOriginAllowed(origin)))
            {
                return result;
            }

            // With credentials the origin is named, never "*"; a named origin makes the response
            // vary by origin.
            result.AllowedOrigin = policy.AllowAnyOrigin && !policy.SupportsCredentials ? CorsConstants.AnyOrigin : origin;
            result.VaryByOrigin = result.AllowedOrigin != CorsConstants.AnyOrigin;

            if (!result.IsPreflightRequest)
            {
                foreach (var header in policy.ExposedHeaders)
                {
                    result.AllowedExposedHeaders.Add(header);
                }

                return result;
            }

            var requestHeaders = headers.GetValueOrEmptyString(CorsConstants.AccessControlRequestHeaders).ToString()
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var methodAllowed = policy.AllowAnyMethod || policy.Methods.Contains(requestMethod, StringComparer.OrdinalIgnoreCase);
            var headersAllowed = policy.AllowAnyHeader || requestHeaders.All(h => policy.Headers.Contains(h, StringComparer.OrdinalIgnoreCase));
            if (!methodAllowed || !headersAllowed)
            {
                result.AllowedOrigin = null;
                return result;
            }

            result.AllowedMethods.Add(requestMethod);
            foreach (var header in requestHeaders)
            {
                result.AllowedHeaders.Add(header);
            }

            result.PreflightMaxAge = policy.PreflightMaxAge;
            return result;
        }

        public void ApplyResult(CorsResult result, IAdaptedHttpResponse response)
        {
            if (result == null) throw new ArgumentNullException(nameof(result));
            if (response == null) throw new ArgumentNullException(nameof(response));

            if (result.VaryByOrigin)
            {
                response.SetHeader("Vary", CorsConstants.Origin);
            }

            if (result.AllowedOrigin == null)
            {
                return;
            }

            response.SetHeader(CorsConstants.AccessControlAllowOrigin, result.AllowedOrigin);
            if (result.SupportsCredentials)
            {
                response.SetHeader(CorsConstants.AccessControlAllowCredentials, "true");
            }

            if (result.IsPreflightRequest)
            {
                if (result.AllowedMethods.Count > 0)
                {
                    response.SetHeader(CorsConstants.AccessControlAllowMethods, string.Join(",", result.AllowedMethods));
                }

                if (result.AllowedHeaders.Count > 0)
                {
                    response.SetHeader(CorsConstants.AccessControlAllowHeaders, string.Join(",", result.AllowedHeaders));
                }

                if (result.PreflightMaxAge.HasValue)
                {
                    response.SetHeader(CorsConstants.AccessControlMaxAge, ((long)result.PreflightMaxAge.Value.TotalSeconds).ToString());
                }
            }
            else if (result.AllowedExposedHeaders.Count > 0)
            {
                response.SetHeader(CorsConstants.AccessControlExposeHeaders, string.Join(",", result.AllowedExposedHeaders));
            }
        }
    }
}
