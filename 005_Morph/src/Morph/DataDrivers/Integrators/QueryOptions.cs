using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Morph.DataDrivers.Integrators
{
    /// <summary>
    /// Named query parameters of a request, gathered before it is sent. <see cref="Option"/> and
    /// <see cref="Options"/> change this instance and return it, so a call whose result is not kept still
    /// adds its parameter; a name given again replaces its earlier value. A value is rendered when the query
    /// is built: null is left out, a boolean is written in lower case, a list gives the parameter once per
    /// item, a number is written in the invariant culture.
    /// </summary>
    internal sealed class QueryOptions
    {
        private readonly List<KeyValuePair<string, Func<QueryOptions, object>>> options =
            new List<KeyValuePair<string, Func<QueryOptions, object>>>();

        public QueryOptions Option(string name, Func<QueryOptions, object> value)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            options.RemoveAll(pair => pair.Key == name);
            options.Add(new KeyValuePair<string, Func<QueryOptions, object>>(name, value));
            return this;
        }

        public QueryOptions Options(Dictionary<string, object> values)
        {
            foreach (var pair in values ?? new Dictionary<string, object>())
            {
                var value = pair.Value;
                Option(pair.Key, _ => value);
            }
            return this;
        }

        /// <summary>The query string of the parameters (escaped, joined by '&amp;', without a leading '?').</summary>
        public string ToQueryString()
        {
            return string.Join("&", Render(options.Select(pair => new KeyValuePair<string, object>(pair.Key, pair.Value?.Invoke(this))))
                .Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value)));
        }

        /// <summary>Each parameter as the name and text pairs of a query string.</summary>
        public static IEnumerable<KeyValuePair<string, string>> Render(IEnumerable<KeyValuePair<string, object>> values)
        {
            foreach (var pair in values)
            {
                if (pair.Value is string || pair.Value is not IEnumerable items)
                {
                    var text = RenderValue(pair.Value);
                    if (text != null)
                    {
                        yield return new KeyValuePair<string, string>(pair.Key, text);
                    }
                    continue;
                }
                foreach (var item in items)
                {
                    var text = RenderValue(item);
                    if (text != null)
                    {
                        yield return new KeyValuePair<string, string>(pair.Key, text);
                    }
                }
            }
        }

        private static string RenderValue(object value)
        {
            return value switch
            {
                null => null,
                string text => text,
                bool flag => flag ? "true" : "false",
                IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
                _ => value.ToString(),
            };
        }
    }
}
