/*
 * Expands a web request action into one WebRequest per element of its property array, with index i
 * selecting the values for the i-th request. Path, URL parameter names and values, and header
 * values are first compiled into CachedProperty objects, while the body and response mode are
 * prepared by the four-argument helpers; inside the loop each is resolved for index i. As an
 * iterator, nothing runs until enumeration starts, including the null checks.
 */
using System;
using System.Collections.Generic;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Collections;
using Morph.FSContracts;

namespace Morph.DataDrivers.WebRequests
{
    public static partial class IterateWebRequestBuilder
    {
        public static IEnumerable<WebRequest> BuildWebRequest(WebRequestAction webRequestAction, Dataset ds)
        {
            if (webRequestAction == null) throw new ArgumentNullException(nameof(webRequestAction));
            if (ds == null) throw new ArgumentNullException(nameof(ds));

            var properties = webRequestAction.Properties.Item1;
            
            var pars = webRequestAction.Module.Parameters;
            
            var urlForIterations = CachedPropertyHelper.ToRawCachedProperty(webRequestAction.Path, pars, properties, true, true);
            var uriParameterPairs = new List<Tuple<CachedProperty, CachedProperty>>();

            // When AddUrlParameters is false no pairs are added, and each request gets an empty
            // parameter dictionary.
            if (webRequestAction.AddUrlParameters)
            {
                foreach (var p in webRequestAction.UrlParameters)
                {
                    uriParameterPairs.Add(new Tuple<CachedProperty, CachedProperty>(
                        CachedPropertyHelper.ToRawCachedProperty(p.Item1, pars, properties, false, false), 
                        CachedPropertyHelper.ToRawCachedProperty(p.Item2, pars, properties, false, false))
                    );
                }
            }

            var headerPairs = new List<Tuple<string, CachedProperty>>();

            foreach (var h in webRequestAction.Headers)
            {
                headerPairs.Add(new Tuple<string, CachedProperty>(h.Header, CachedPropertyHelper.ToRawCachedProperty(h.Value, pars, properties, false, false)));
            }

            var requestBodyForIterations = buildWebRequestBody(webRequestAction, pars, properties, ds);
            var responseModeForIterations = buildResponseMode(webRequestAction, pars, properties, ds);

            // An empty property array yields no requests.
            for (var i = 0; i <= properties.Length - 1; i++)
            {
                // Header names compare case-insensitively, so a later header differing only in
                // case replaces an earlier one's value.
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                //add constant headers
                foreach (var header in headerPairs)
                {
                    headers[header.Item1] = header.Item2.GetTextValue(i);
                }

                var urlParameters = new UrlParametersDictionary();
                foreach (var p in uriParameterPairs)
                {
                    urlParameters.Add(p.Item1.GetTextValue(i), p.Item2.GetTextValue(i));
                }

                // Body and response mode come from the per-index overloads of the same helpers,
                // given the prepared values and i.
                var wr = new WebRequest
                {
                    Path = urlForIterations.GetTextValue(i),
                    HttpMethod = webRequestAction.Method,
                    ResponseMode = buildResponseMode(responseModeForIterations, i),
                    Headers = headers, 
                    UrlParameters = urlParameters, 
                    WebRequestBody = buildWebRequestBody(requestBodyForIterations, i)
                };

                yield return wr;
            }
        }
    }
}
