/*
 * Turns an iterate web request action into one request per input record. The path, URL parameters,
 * header values, body and response settings are each compiled once into cached properties over the
 * action's input, and the loop then reads all of them at the same record index i to build that
 * record's request. Because Build is an iterator, nothing runs, not even the null checks, until
 * the caller starts enumerating, and each request is built only when the caller asks for the next
 * one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.FSContracts;

namespace Morph.DataDrivers.WebRequests
{
    /// <summary>
    /// Builds an enumerable of appropriate webrequest given incoming record iterations.
    /// </summary>
    public static partial class IterateWebRequestBuilder
    {
        /// <summary>
        /// Makes a new instance of an enumeration of <see cref="WebRequest"/>-s given the parameters.
        /// </summary>
        public static IEnumerable<WebRequest> Build(IterateWebRequestAction action, ActionExecutionContext context)
        {
            // These checks run on the first MoveNext rather than when Build is called, since the
            // whole method body is deferred.
            if (action is null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var input = action.Properties.Item1;
            var parameterCollection = action.Module.Parameters;
            var pathCachedProperty = CachedPropertyHelper.ToRawCachedProperty(action.Path, parameterCollection, input, DateConversion.ISODateTime, action.FirstInput, true, true);
            var urlParams = new List<Tuple<CachedProperty, CachedProperty>>();
            if (action.AddUrlParameters)
            {
                foreach (var typedPair in action.UrlParameters)
                {
                    // Each pair is compiled with different date conversions: Bypass for the
                    // parameter name and ISODateTime for its value.
                    urlParams.Add(new Tuple<CachedProperty, CachedProperty>(CachedPropertyHelper.ToRawCachedProperty(typedPair.Item1, parameterCollection, input, DateConversion.Bypass, action.FirstInput, false, false), CachedPropertyHelper.ToRawCachedProperty(typedPair.Item2, parameterCollection, input, DateConversion.ISODateTime, action.FirstInput, false, false)));
                }
            }

            var headerParams = new List<Tuple<string, CachedProperty>>();
            foreach (var httpHeader in action.Headers)
            {
                headerParams.Add(new Tuple<string, CachedProperty>(httpHeader.Header, CachedPropertyHelper.ToRawCachedProperty(httpHeader.Value, parameterCollection, input, DateConversion.ISODateTime, action.FirstInput, false, false)));
            }

            // Body and response settings are resolved once, outside the loop, and then read per
            // record by index.
            var wb = BuildBodyProperty(action, parameterCollection, input, context);
            var responseProperty = BuildResponseProperty(action, parameterCollection, input, context);
            var filePath = context.FilePath;

            // One request per input record; an empty input yields nothing.
            for (var i = 0; i <= input.Length - 1; i++)
            {
                // Header names are matched case-insensitively and set through the indexer, so two
                // headers that differ only in case end up as one entry holding the later value.
                var headerParam = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
                foreach (var tuple in headerParams)
                {
                    headerParam[tuple.Item1] = tuple.Item2.GetTextValue(i);
                }

                var urlParam = new UrlParametersDictionary();
                foreach (var tuple in urlParams)
                {
                    urlParam.Add(tuple.Item1.GetTextValue(i), tuple.Item2.GetTextValue(i));
                }

                // Every per-record value is read at the same index i, so all cached properties
                // must cover the same input rows.
                var path = pathCachedProperty.GetTextValue(i);
                var requestBody = GetBodyText(wb, i);
                var webRequest = new WebRequest
                {
                    Path = path,
                    HttpMethod = action.Method,
                    ResponseMode = GetResponseMode(responseProperty, i, filePath),
                    Headers = headerParam,
                    UrlParameters = urlParam,
                    WebRequestBody = requestBody
                };
                yield return webRequest;
            }

            yield break;
        }
    }
}
