/*
 * Expands one web request action into a lazy sequence of WebRequest objects, one per row of the
 * action's property values. Path, URL parameters and headers are first turned into cached
 * properties against the module parameters and those rows, and the body and response mode are
 * resolved the same way; the loop then reads each of them at the row index to fill that row's
 * request. Rows are produced in index order, and nothing is built until enumeration starts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Morph.CSContracts.Parameters;
using Morph.FSContracts;

namespace Morph.DataDrivers.WebRequests
{
    /// <summary>
    /// Builder of a web requests iteration by web request actions.
    /// </summary>
    public static partial class IterateWebRequestBuilder
    {
        ///	<summary>
        ///	Builds an IEnumerable of a web requests iteration by web request action.
        ///	</summary>
        ///	<param name="action">A web request action.</param>
        ///	<param name="parameterValues">Module parameter values.</param>
        /// <param name="readingCancellationTokenSource"></param>
        ///	<returns>An IEnumerable of web requests that should be downloaded.</returns>
        public static IEnumerable<WebRequest> Build(Actions.WebRequestAction action, ParameterCollection parameterValues, CancellationTokenSource readingCancellationTokenSource)
        {
            // As in any iterator method, these null checks run on the first MoveNext, not when
            // Build is called.
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            if (readingCancellationTokenSource == null)
            {
                throw new ArgumentNullException("readingCancellationTokenSource");
            }

            // Item1 of the action's property tuple is the array of rows; its Length sets how many
            // requests are yielded, so an empty array yields none.
            var actionProperties = action.Properties.Item1;
            var parameters = parameterValues;

            var rawPath = action.Path.ToRawCachedProperty(parameters, actionProperties, true, true);

            var rawUrlParameters = new List<Tuple<CachedProperty, CachedProperty>>();
            // URL parameters are resolved only when AddUrlParameters is set; otherwise every
            // request gets an empty UrlParametersDictionary.
            if (action.AddUrlParameters)
            {
                foreach (var urlParameter in action.UrlParameters)
                {
                    rawUrlParameters.Add(new Tuple<CachedProperty, CachedProperty>(urlParameter.Item1.ToRawCachedProperty(parameters, actionProperties), 
                        urlParameter.Item2.ToRawCachedProperty(parameters, actionProperties)));
                }
            }
            
            var headers = new List<Tuple<string, CachedProperty>>();
            foreach (var header in action.Headers)
            {
                headers.Add(new Tuple<string, CachedProperty>(header.Header, header.Value.ToRawCachedProperty(parameters, actionProperties)));
            }

            var rawRequestBody = GetWebRequestBodyCachedProperty(action, parameters, actionProperties, readingCancellationTokenSource);
            var rawResponseMode = GetResponseModeCachedProperty(action, parameters, actionProperties, readingCancellationTokenSource);

            for (int i = 0; i < actionProperties.Length; i++)
            {
                // Header names compare case-insensitively, so two configured headers differing
                // only in case collapse into one entry, with the later value winning.
                var headersRow = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var header in headers)
                {
                    headersRow[header.Item1] = header.Item2.GetTextValue(i);
                }

                var urlParameters = new UrlParametersDictionary();
                foreach (var urlParameter in rawUrlParameters)
                {
                    urlParameters.Add(urlParameter.Item1.GetTextValue(i), urlParameter.Item2.GetTextValue(i));
                }

                // Body and response mode come as sequences picked by row with ElementAt(i), while
                // path, headers and URL parameters are read by row with GetTextValue(i).
                var webRequest =
                    new WebRequest
                    {
                        Path = rawPath.GetTextValue(i),
                        HttpMethod = action.Method,
                        ResponseMode = rawResponseMode.ElementAt(i),
                        Headers = headersRow,
                        UrlParameters = urlParameters,
                        WebRequestBody = rawRequestBody.ElementAt(i)
                    };

                yield return webRequest;
            }
        }
    }
}
