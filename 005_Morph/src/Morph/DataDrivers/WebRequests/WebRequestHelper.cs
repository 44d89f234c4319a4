/*
 * Helpers for building request URLs. ParseBaseUrl checks a connector's base URL and normalizes it,
 * adding a warning to the validation context when the scheme is missing. JoinWithQueryParameters
 * appends escaped query parameters to a relative path.
 */
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Web;

namespace Morph.DataDrivers.WebRequests
{
    public static class WebRequestHelper
    {
        /// <summary>
        /// Tries to parse a URL based on a string. If the string does not start with a scheme, http is used.
        /// </summary>
        public static Uri ParseBaseUrl(string baseUrl, WebRequestValidationContext webRequestValidationContext)
        {
            // Both arguments are required; null throws ArgumentNullException.
            if (baseUrl == null)
                throw new ArgumentNullException(nameof(baseUrl));

            if (webRequestValidationContext == null)
                throw new ArgumentNullException(nameof(webRequestValidationContext));

            if (!baseUrl.StartsWith(Uri.UriSchemeHttp + Uri.SchemeDelimiter, StringComparison.InvariantCultureIgnoreCase) &&
                !baseUrl.StartsWith(Uri.UriSchemeHttps + Uri.SchemeDelimiter, StringComparison.InvariantCultureIgnoreCase))
            {
                // A missing scheme only adds a warning, which says http is assumed; parsing
                // continues.
                webRequestValidationContext.AddSingleWarning("Scheme asssumption",
                    $"https://github.com/TordaNix/tordanix/issues/1346.{Environment.NewLine}We recommend specifying the scheme explicitly, such as http://, https://, or ws://, wss://.{Environment.NewLine}For now, we assume the scheme is http:// because the provided URL does not include one.");
            }

            // The raw string is path-encoded before NetworkUtil.CreateUriFromHost turns it into a
            // Uri.
            var url = NetworkUtil.CreateUriFromHost(HttpUtility.UrlPathEncode(baseUrl));

            if (!url.Scheme.Equals(Uri.UriSchemeHttp, StringComparison.InvariantCultureIgnoreCase) && !url.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new Exception("Scheme is not supported, supported are http and https");
            }

            if (!string.IsNullOrEmpty(url.Query))
            {
                throw new Exception("Base URL should not contains query parameters");
            }


            // The validated Uri is passed through NetworkUtil.MakeUriWithSlash before it is
            // returned.
            return NetworkUtil.MakeUriWithSlash(url);
        }


        /// <summary>
        /// For example, path "items" with {a: "1 2", b: ""} gives "items?a=1%202&amp;b". Entries
        /// with empty keys are dropped. If every key is empty, the path comes back unchanged.
        /// </summary>
        public static string JoinWithQueryParameters(string path, UrlParametersDictionary urlParams)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            if (urlParams == null)
                throw new ArgumentNullException(nameof(urlParams));
            
            if (urlParams.KeysCount > 0)
            {
                var joinedParams = new List<string>();
                foreach (var param in urlParams.IterateKeyPair())
                {
                    var isKeyEmpty = string.IsNullOrEmpty(param.Key);
                    if (!isKeyEmpty)
                    {
                        var isValueEmpty = string.IsNullOrEmpty(param.Value);
                        if (!isValueEmpty)
                        {
                            joinedParams.Add($"{Uri.EscapeDataString(param.Key)}={Uri.EscapeDataString(param.Value)}");
                        }
                        else
                        {
                           
                            // A key with an empty or null value is emitted alone, without "=".
                            joinedParams.Add($"{Uri.EscapeDataString(param.Key)}");
                        }
                    }
                }

                if (joinedParams.Count > 0)
                {
                    var queryParameters = string.Join("&", joinedParams);
                    // Any "?" already in the path means a query exists, so the new parameters are
                    // joined with "&".
                    bool HasQueryParameters = path.Contains("?");
                    path = HasQueryParameters ? $"{path}&{queryParameters}" : $"{path}?{queryParameters}";
                }
            }
            return path;
        }
    }
}
