/*
 * Turns one iterate web request into a lazy sequence of raw web requests, one for each row in the
 * action's property rows. The path, URL parameter pairs and header values are first resolved into
 * cached properties against the module parameters and those rows. The body and response mode are
 * prepared once by PrepareBody and PrepareResponseMode. The loop then reads every cached property
 * at row index i, so each emitted request carries that row's text values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.FSContracts;

namespace Morph.DataDrivers.WebRequests
{
    /// <summary>
    /// This class provides methods to translate an <see cref="IterateWebRequest"/> into
    /// <see cref="WebRequest"/>s, one for each iterated row.
    /// </summary>
    public static partial class IterateWebRequestBuilder
    {
        /// <summary>
        /// Convert an <see cref="IterateWebRequest"/> to its raw form in
        /// <see cref="WebRequest"/>s.
        /// </summary>
        /// <param name="wr">The web request from which to take the properties</param>
        /// <param name="data">The data to be uploaded as the body of web request</param>
        /// <returns>The raw web requests for further processing</returns>
        public static IEnumerable<WebRequest> queueNWebRequests(this IterateWebRequest wr, Collection<TypifiedTextPair> data)
        {
            // As this is an iterator, these null checks are deferred until enumeration starts.
            if ((object)wr == null)
            {
                throw new ArgumentNullException(nameof(wr));
            }
            if ((object)data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            var rows = ((ActionBase)wr).Properties.Item1;
            var parameters = ((ActionBase)wr).Module.Parameters;
            // The path passes true for both trailing flags, unlike URL parameters and headers,
            // which pass false.
            var path = CachedPropertyHelper.ToRawCachedProperty(wr.Path, parameters, rows, DateConversion.ISODateTime, true, true);

            var urlParameters = new List<Tuple<CachedProperty, CachedProperty>>();
            if (wr.AddUrlParameters)
            {
                foreach (TypifiedTextPair pair in wr.UrlParameters)
                {
                    // Only the parameter value gets ISODateTime conversion; the parameter name
                    // uses DateConversion.Bypass.
                    urlParameters.Add(new Tuple<CachedProperty, CachedProperty>(
                        CachedPropertyHelper.ToRawCachedProperty(pair.Item1, parameters, rows, DateConversion.Bypass, false, false),
                        CachedPropertyHelper.ToRawCachedProperty(pair.Item2, parameters, rows, DateConversion.ISODateTime, false, false)));
                }
            }

            var headers = new List<Tuple<string, CachedProperty>>();
            foreach (WebRequestHeader header in wr.Headers)
            {
                headers.Add(new Tuple<string, CachedProperty>(header.Header, CachedPropertyHelper.ToRawCachedProperty(header.Value, parameters, rows, DateConversion.ISODateTime, false, false)));
            }

            var body = PrepareBody(wr, parameters, rows, data);
            var responseMode = PrepareResponseMode(wr, parameters, rows, data);

            // Runs once per row, so an empty rows array yields no requests.
            for (var i = 0; i <= rows.Length - 1; i++)
            {
                // Header names are compared ignoring case, so headers whose names differ only in
                // case collapse into one entry, and the later one wins.
                var headerValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var header in headers)
                {
                    headerValues[header.Item1] = header.Item2.GetTextValue(i);
                }
                var urlParameterValues = new UrlParametersDictionary();
                foreach (var pair in urlParameters)
                {
                    urlParameterValues.Add(pair.Item1.GetTextValue(i), pair.Item2.GetTextValue(i));
                }
                yield return new WebRequest
                {
                    Path = path.GetTextValue(i),
                    HttpMethod = wr.Method,
                    ResponseMode = GetResponseMode(responseMode, i),
                    Headers = headerValues,
                    UrlParameters = urlParameterValues,
                    WebRequestBody = GetBody(body, i)
                };
            }
        }
    }
}
