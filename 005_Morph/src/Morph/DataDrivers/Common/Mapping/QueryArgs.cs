/*
 * Collects named query parameters, each holding one or more string values, and writes selected
 * ones onto a URL held in a StringBuilder. Callers set values through the indexer or SetMultiple.
 * AppendParameterValuesToQuery then maps internal parameter names to query-string names and passes
 * the pairs to BuildQueryString, which chooses between ? and & and escapes each key and value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Morph.DataDrivers.Common.Mapping
{
    public class QueryArgs
    {
        private readonly Dictionary<string, List<string>> parameterDictionary =
            new Dictionary<string, List<string>>();

        public QueryArgs()
        {
        }

        /// <summary>
        /// Each value list is duplicated, so list changes in the copy do not reach the original.
        /// </summary>
        public QueryArgs(QueryArgs args)
        {
            this.parameterDictionary = new Dictionary<string, List<string>>();
            foreach (var pair in args.parameterDictionary)
            {
                this.parameterDictionary[pair.Key] = new List<string>(pair.Value);
            }
        }

        /// <summary>
        /// Write-only; an assignment replaces any earlier values for the key with a single value.
        /// </summary>
        public string this[string key]
        {
            set => this.parameterDictionary[key] = new List<string> { value };
        }

        public void SetMultiple(string key, IEnumerable<string> values)
        {
            this.parameterDictionary[key] = new List<string>(values);
        }

        public static void BuildQueryString(
            StringBuilder builder,
            IEnumerable<KeyValuePair<string, string>> queryParameters)
        {
            var hasQuery = false;

            // A ? already in the builder means a query has started, so the first new pair is
            // joined with & instead.
            for (var i = 0; i < builder.Length; i++)
            {
                if (builder[i] != '?')
                {
                    continue;
                }

                hasQuery = true;
                break;
            }

            foreach (var pair in queryParameters)
            {
                // Example: "/items?a=1" with the pairs (b,2) and (c,3) becomes
                // "/items?a=1&b=2&c=3", while "/items" becomes "/items?b=2&c=3".
                builder.Append(hasQuery ? '&' : '?');
                // Uri.EscapeDataString percent-encodes reserved characters such as space, & and =,
                // and throws on null.
                builder.Append(Uri.EscapeDataString(pair.Key));
                builder.Append('=');
                builder.Append(Uri.EscapeDataString(pair.Value));
                hasQuery = true;
            }
        }

        public void AppendParameterValuesToQuery(
            StringBuilder builder,
            params (string parameter, string queryName)[] parameters)
        {
            var queryParameters = new List<KeyValuePair<string, string>>();

            foreach (var (parameter, queryName) in parameters)
            {
                // Parameters that were never set are skipped, and null entries inside a list are
                // dropped. Each remaining value becomes its own repeated pair, so ids ["1", null,
                // "2"] mapped to id gives id=1&id=2, in the order the parameters were passed.
                if (this.parameterDictionary.TryGetValue(
                        parameter,
                        out var items)
                    && !items.IsNullOrEmpty())
                {
                    queryParameters.AddRange(items.Where(x => x != null).Select(x => new KeyValuePair<string, string>(queryName, x)));
                }
            }

            BuildQueryString(builder, queryParameters);
        }
    }
}
