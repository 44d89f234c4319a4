/*
 * Turns an iterate web request action into one WebRequest per row of the action's input dataset.
 * The path, URL parameters, header values, body and response mode are first resolved into cached
 * properties, so the row loop only reads the i-th value from each. The sequence is lazy: the
 * argument checks run when enumeration starts, and each request is built only when the caller asks
 * for it.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Scheduler;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using static Morph.CSContracts.DataConnectors.DataConnection;


namespace Morph.DataDrivers.WebRequests
{
    public static partial class IterateWebRequestBuilder
    {
        /// <summary>
        /// Builds the iterate web requests: each web request is prepared with the nth row of the input dataset
        /// </summary>
        /// <param name="action">Current iterate web request action</param>
        /// <param name="outputDataset">What will be the output dataset for this query</param>
        public static IEnumerable<WebRequest> IterateBuildWebRequests(IterateWebRequestAction action, Dataset outputDataset)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            if (outputDataset == null) throw new ArgumentNullException(nameof(outputDataset));

            // Item1 of the action's properties is the input dataset whose rows drive the loop and
            // whose columns the cached properties refer to.
            var inputDataset = action.Properties.Item1;
            var parameters = action.Module.Parameters;

            // Only the path substitutes parameters into plain text now, and it leaves missing
            // parameters unchanged; header and URL values keep their text as written.
            var path = TypifiedTextExt.ToCachedProperty(action.Path, parameters, inputDataset, substituteTextParamters: true, ignoreMissingParams: true);

            var urlParems = new List<Tuple<CachedProperty, CachedProperty>>();
            // URL parameters are collected only when the action enables them; otherwise every
            // request gets an empty UrlParametersDictionary.
            if (action.AddUrlParameters)
            {
                foreach (var param in action.UrlParameters)
                {
                    var item1 = TypifiedTextExt.ToCachedProperty(param.Item1, parameters, inputDataset);
                    var item2 = TypifiedTextExt.ToCachedProperty(param.Item2, parameters, inputDataset);
                    urlParems.Add(new Tuple<CachedProperty, CachedProperty>(item1, item2));
                }
            }

            var headers = new List<Tuple<string, CachedProperty>>();
            foreach (var header in action.Headers)
            {
                headers.Add(new Tuple<string, CachedProperty>(header.Header, TypifiedTextExt.ToCachedProperty(header.Value, parameters, inputDataset)));
            }

            var body = BuildRequestBody(action, parameters, inputDataset, outputDataset);

            BuildResponseMode(action, parameters, inputDataset, outputDataset);
            var responseMode = BuildResponseMode(action, parameters, inputDataset, outputDataset);

            // An empty input dataset yields no requests at all.
            for (int i = 0; i <= inputDataset.Length - 1; i++) // Loop through each row of input dataset
            {
                // A fresh dictionary per row keeps requests from sharing header state; a header
                // named twice keeps its last value.
                var headersDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); // case insensitive
                foreach (var item in headers)
                {
                    headersDict[item.Item1] = item.Item2.GetTextValue(i); // the value for the i-th row
                }

                // Build the url parameters for each row
                var rowUrlParms = new UrlParametersDictionary();
                foreach (var item in urlParems)
                {
                    rowUrlParms.Add(item.Item1.GetTextValue(i), item.Item2.GetTextValue(i));
                }

                var br = new WebRequest
                {
                    Path = path.GetTextValue(i),
                    HttpMethod = action.Method,
                    ResponseMode = GetRowValue(responseMode, i),
                    Headers = headersDict,
                    UrlParameters = rowUrlParms,
                    WebRequestBody = GetRowValue(body, i)
                };

                yield return br;
            }
        }
    }
}
