using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Morph.DataDrivers.Common.Mapping;
using Morph.DataDrivers.Common.Uri;

namespace Morph.DataDrivers.Integrators
{
    /// <summary>
    /// Represents query arguments for Morph.DataDrivers
    /// </summary>
    public class QueryArgs
    {
        /// <summary>
        /// Dictionary containing arguments and their values
        /// </summary>
        private readonly Dictionary<QueryArg, List<string>?> arguments = new Dictionary<QueryArg, List<string>?>();

        // Column mapping for the source
        private OutputColumnMapping columnMapping = OutputColumnMapping.Identity;


        /// <summary>
        /// Create an empty <see cref="QueryArgs"/> instance.
        /// </summary>
        public QueryArgs()
        {
        }


        /// <summary>
        /// Create <see cref="QueryArgs"/> populated with the specified arguments and corresponding values.
        /// E.g: ("Destination", "TestSchema.TestTable")
        /// </summary>
        /// <param name="values">(QueryArg, Value) tuples.</param>
        public QueryArgs(params (QueryArg key, string value)[] values)
        {
            // A later pair with the same key replaces the earlier one, so only the last value for
            // a repeated arg is kept.
            foreach (var pair in values)
            {
                this.arguments[pair.key] = new List<string> { pair.value };
            }
        }


        /// <summary>
        /// Create <see cref="QueryArgs"/> populated with arguments from another <see cref="QueryArgs"/> instance.
        /// </summary>
        public QueryArgs(QueryArgs args)
        {
            if (args is null) throw new ArgumentNullException(nameof(args));
            // ColumnMapping is taken from the source, which would otherwise stay at
            // OutputColumnMapping.Identity.
            this.arguments = new Dictionary<QueryArg, List<string>?>();
            this.ColumnMapping = args.ColumnMapping;

            // Each value list is copied, so changing this instance never alters the source; a null
            // list would make the List constructor throw.
            foreach (var pair in args.arguments)
            {
                this.arguments[pair.Key] = new List<string>(pair.Value);
            }
        }


        /// <summary>
        /// Column mapping for the source.
        /// </summary>
        public OutputColumnMapping ColumnMapping
        {
            get => this.columnMapping;
            set => this.columnMapping = value;
        }


        /// <summary>
        /// Empty query-args
        /// </summary>
        public static QueryArgs None => new QueryArgs();


        /// <summary>
        /// Create <see cref="QueryArgs"/> containing only a raw query string.
        /// </summary>
        public static QueryArgs RawQuery(string qureyText) => new QueryArgs((QueryArg.RawQuery, qureyText));


        /// <summary>
        /// Get or set a (QueryArg, Value) pair.
        /// </summary>
        /// <param name="key">The argument.</param>
        /// <returns>The argument value.</returns>
        public string? this[QueryArg key]
        {
            get
            {
                if (this.arguments.TryGetValue(key, out var value))
                {
                    // An arg whose stored list is null or empty reads as null here, the same as an
                    // absent arg.
                    return value?.FirstOrDefault();
                }

                return null;
            }

            set
            {
                // Assigning replaces all values set by SetMultiple with a single entry, which may
                // itself be null.
                this.arguments[key] = new List<string> { value };
            }
        }


        /// <summary>
        /// Set multiple values for the specified query arg.
        /// </summary>
        /// <param name="key">The query arg (Column, Filter, etc)</param>
        /// <param name="values">The values to set for the query arg.</param>
        public void SetMultiple(QueryArg key, IEnumerable<string> values)
        {
            // The values are copied at call time, so a lazy sequence is enumerated once, and later
            // changes to the source have no effect.
            this.arguments[key] = new List<string>(values);
        }


        /// <summary>
        /// Get a required query argument.
        /// </summary>
        /// <param name="key">The argument.</param>
        /// <param name="validationError">Error message to show when the required value is not set.</param>
        /// <exception cref="System.Exception">
        /// Will throw an exception if the value is not set.
        /// </exception>
        public string? GetRequired(QueryArg key, string? validationError = null)
        {
            // Only absence throws; an arg that is present with a null or empty list returns null
            // instead.
            if (!this.arguments.TryGetValue(key, out var value))
            {
                throw new Exception(validationError ?? $"Must specify value for '{key}'.");
            }

            if (value is null)
            {
                return null;
            }

            return value.FirstOrDefault();
        }


        /// <summary>
        /// Builds an uri query string with the given parameters.
        /// </summary>
        /// <param name="builder">Builder containing a raw uri string and that will be appended with the query string.</param>
        /// <param name="queryParameters">Key-value pairs that will enter the string as parameters</param>
        public static void BuildQueryString(StringBuilder builder, params (string key, string value)[] queryParameters)
        {
            BuildQueryString(builder, queryParameters.Select(a => new KeyValuePair<string, string>(a.key, a.value)));
        }


        /// <summary>
        /// Builds an uri query string with the given parameters.
        /// </summary>
        /// <param name="builder">Builder containing a raw uri string and that will be appended with the query string.</param>
        /// <param name="queryParameters">Key-value pairs that will enter the string as parameters</param>
        public static void BuildQueryString(StringBuilder builder, IEnumerable<KeyValuePair<string, string>> queryParameters)
        {
            // If the builder already holds a '?', the URI has a query, so new parameters must
            // start with '&' instead.
            var addQuestionMarks = false;

            for (var i = 0; i < builder.Length; i++)
            {
                if (builder[i] == '?')
                {
                    addQuestionMarks = true;
                    break;
                }
            }

            foreach (var param in queryParameters)
            {
                // The first pair gets '?' unless one already exists; every later pair gets '&'.
                // E.g. "api" with (a,1),(b,2) becomes "api?a=1&b=2".
                builder.Append(addQuestionMarks ? '&' : '?');
                // Keys and values are percent-escaped so '&', '=', spaces and '?' in them cannot
                // break the query structure.
                builder.Append(Uri.EscapeDataString(param.Key));
                builder.Append('=');
                builder.Append(Uri.EscapeDataString(param.Value));
                addQuestionMarks = true;
            }
        }


        /// <inheritdoc cref="BuildQueryString(StringBuilder, IEnumerable{KeyValuePair{string, string}})"/>
        public void AppendParameterValuesToQuery(StringBuilder builder, params (QueryArg arg, string parameterName)[] parameters)
        {
            var queryParams = new List<KeyValuePair<string, string>>();

            foreach (var parameter in parameters)
            {
                if (this.arguments.TryGetValue(parameter.arg, out var value))
                {
                    if (value != null && value.Any())
                    {
                        // A multi-valued arg yields one pair per value under the same name, e.g.
                        // name=x&name=y.
                        queryParams.AddRange(value.Where(a => a != null).Select(a => new KeyValuePair<string, string>(parameter.parameterName, a)));
                    }
                }
            }

            // Args that are missing, null or empty add nothing, and with no pairs the builder
            // stays unchanged.
            BuildQueryString(builder, queryParams);
        }


        public bool TryGetValue(QueryArg key, out string? value)
        {
            if (!this.arguments.TryGetValue(key, out var values))
            {
                value = null;
                return false;
            }

            // Present but null or empty counts as not found, unlike Contains, which reports any
            // stored key.
            if (values is null || !values.Any())
            {
                value = null;
                return false;
            }

            value = values?.FirstOrDefault();
            return true;
        }


        public bool Contains(QueryArg queryArg)
        {
            return this.arguments.ContainsKey(queryArg);
        }


        /// <summary>
        /// Gets the typed value of the argument passed in the <typeparamref name="T"> generic type.</typeparamref>
        /// </summary>
        /// <typeparam name="T">Generic type which the parameter would be converted to.</typeparam>
        /// <param name="arg">The query arg to get the value from.</param>
        /// <param name="defaultValue">A default value to return if the parameter for the arg does not exist.</param>
        /// <returns>The value of the passed argument.</returns>
        public T? GetValueOrDefault<T>(QueryArg arg, T? defaultValue = default)
        {
            if (!this.arguments.TryGetValue(arg, out var values))
            {
                return defaultValue;
            }

            // A stored null list is not guarded here and throws on Any.
            if (!values.Any())
            {
                return defaultValue;
            }

            // For a type such as int?, conversion targets int, since Convert.ChangeType cannot
            // target a Nullable type directly.
            var genericType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);

            // if this throws an exception or we get a null reference exception, something is really broken.
            return (T?)Convert.ChangeType(values.FirstOrDefault(), genericType);
        }
    }
}
