/*
 * Produces one WebRequest for each row. The path, URL parameters, headers, body and result mode
 * are first resolved once into cached properties from the action and its module parameters. Each
 * row index then reads its text values out of them. Requests are yielded lazily, so the null
 * checks run on the first MoveNext.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.FSContracts;
using System;
using System.Collections.Generic;

namespace Morph.DataDrivers.WebRequests
{
    public static partial class IterateWebRequestBuilder
    {
        public static IEnumerable<WebRequest> GetWebRequests(WebRequestAction action, MorphFaxFile fax)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            if (fax == null)
                throw new ArgumentNullException(nameof(fax));

            // The Length of this value sets how many requests are produced, and the same value is
            // passed to every cached property so that each can be read by row index.
            var rowsCount = action.Properties.Item1;
            ParameterCollection parameters = action.Module.Parameters;
            // Only the path is marked required and URL-encoded; URL parameter names, their values
            // and header values are resolved without encoding.
            CachedProperty path = CachedPropertyHelper.ToRawCachedProperty(action.Path, parameters, rowsCount, isRequired: true, isUrlEncoderNeeded: true);

            List<Tuple<CachedProperty, CachedProperty>> urlParameters = new List<Tuple<CachedProperty, CachedProperty>>();

            // URL parameters are ignored entirely unless AddUrlParameters is set.
            if (action.AddUrlParameters)
            {
                foreach (TypifiedTextPair urlPair in action.UrlParameters)
                {
                    CachedProperty urlParameter = CachedPropertyHelper.ToRawCachedProperty(urlPair.Item1, parameters, rowsCount, false, false);
                    CachedProperty urlValue = CachedPropertyHelper.ToRawCachedProperty(urlPair.Item2, parameters, rowsCount, false, false);
                    urlParameters.Add(new Tuple<CachedProperty, CachedProperty>(urlParameter, urlValue));
                }
            }

            List<Tuple<string, CachedProperty>> headers = new List<Tuple<string, CachedProperty>>();
            foreach (WebRequestHeader header in action.Headers)
            {
                CachedProperty headerValue = CachedPropertyHelper.ToRawCachedProperty(header.Value, parameters, rowsCount, false, false);
                headers.Add(new Tuple<string, CachedProperty>(header.Header, headerValue));
            }

            // The body and result mode are built once here, and the values for each row are taken
            // later through GetRowBody and GetRowResultMode.
            var body = BuildBody(action, parameters, rowsCount, fax);
            var resultMode = BuildResultMode(action, parameters, rowsCount, fax);

            for (int i = 0; i <= rowsCount.Length - 1; ++i)
            {
                // Header names are matched case-insensitively, and indexer assignment means a
                // header repeated under the same name keeps its last value.
                Dictionary<string, string> headersCollection = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (Tuple<string, CachedProperty> header in headers)
                {
                    headersCollection[header.Item1] = header.Item2.GetTextValue(i);
                }

                UrlParametersDictionary urlCollection = new UrlParametersDictionary();
                foreach (Tuple<CachedProperty, CachedProperty> urlParameter in urlParameters)
                {
                    urlCollection.Add(urlParameter.Item1.GetTextValue(i), urlParameter.Item2.GetTextValue(i));
                }

                var request = new WebRequest
                {
                    Path = path.GetTextValue(i),
                    HttpMethod = action.Method,
                    ResponseMode = GetRowResultMode(resultMode, i),
                    Headers = headersCollection,
                    UrlParameters = urlCollection,
                    WebRequestBody = GetRowBody(body, i)
                };

                yield return request;
            }
        }
    }
}
