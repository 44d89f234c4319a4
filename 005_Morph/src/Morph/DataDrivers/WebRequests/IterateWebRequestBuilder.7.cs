/*
 * Turns one iterate-over destination into a lazy sequence of WebRequest objects, one for each
 * index of its data type. The path, URL parameters, headers, body and response mode are each
 * converted once into cached properties before the loop. Then, for each index, every property
 * yields its text value at that index, and those values fill one request. Only the HTTP method is
 * the same for every request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Properties;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.DataDrivers.WebRequests
{
    public static partial class IterateWebRequestBuilder
    {
        public static IEnumerable<WebRequest> BuildWebRequests(this WebRequestIterateOverDestination iterateOverDestination, ISource source)
        {
            // Because the method is an iterator, these null checks run on the first MoveNext, not
            // when BuildWebRequests is called.
            if (iterateOverDestination == null)
                throw new ArgumentNullException(nameof(iterateOverDestination));

            if (source == null)
                throw new ArgumentNullException(nameof(source));

            var dataType = iterateOverDestination.Properties.Item1;
            var parameters = iterateOverDestination.Module.Parameters;

            // The path is the only property converted with both flags true; URL parameter names
            // and values and header values use false for both.
            var path = CachedPropertyHelper.ToRawCachedProperty(
                iterateOverDestination.Path, parameters, dataType, true, true);

            var urlParametersProperties = new List<Tuple<CachedProperty, CachedProperty>>();            
            // When AddUrlParameters is false the list stays empty, so each request gets an empty
            // UrlParametersDictionary.
            if (iterateOverDestination.AddUrlParameters)
            {
                foreach (var up in iterateOverDestination.UrlParameters)
                {
                    urlParametersProperties.Add(new Tuple<CachedProperty, CachedProperty> (
                            CachedPropertyHelper.ToRawCachedProperty(up.Item1, parameters, dataType, false, false), 
                            CachedPropertyHelper.ToRawCachedProperty(up.Item2, parameters, dataType, false, false))
                        );
                }
            }
   
            var headersProperties = new List<Tuple<string, CachedProperty>>();
            foreach (var h in iterateOverDestination.Headers)
            {
                headersProperties.Add(new Tuple<string,CachedProperty>(
                        h.Header,
                        CachedPropertyHelper.ToRawCachedProperty(h.Value, parameters, dataType, false, false))
                    );
            }

            var requestBody = iterateOverDestination.BuildWebRequestBody(parameters, dataType, source);

            var responseMode = iterateOverDestination.BuildResponseMode(parameters, dataType, source);

            // Runs dataType.Length times; a zero length yields no requests.
            for (int i = 0; i <= dataType.Length - 1; i++) 
            {
                // Header names compare ignoring case, so two headers that differ only in case
                // share one entry, and the later value wins.
                var headersDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var h in headersProperties)
                {
                    headersDictionary[h.Item1] = h.Item2.GetTextValue(i);
                }

                var urlParameters = new UrlParametersDictionary();

                foreach (var urlParameter in urlParametersProperties)
                {
                    urlParameters.Add(
                        urlParameter.Item1.GetTextValue(i),
                        urlParameter.Item2.GetTextValue(i));
                }

                var command = new WebRequest()
                {
                    Path = path.GetTextValue(i),
                    HttpMethod = iterateOverDestination.Method,
                    ResponseMode = responseMode.GetTextValue(i),
                    Headers = headersDictionary,
                    UrlParameters = urlParameters,
                    WebRequestBody = requestBody.GetTextValue(i)
                };

                yield return command;
            }
        }
    }
}
