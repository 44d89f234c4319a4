/*
 * Guard clauses written as extension methods on the parameter's name, as in
 * nameof(x).ArgumentNotNull(x). Each one throws ArgumentException with a text that names the
 * parameter.
 */
using System;

namespace Morph.WebHook.ApiModels.Extensions
{
    public static class Required
    {
        public static void ArgumentNotNullOrEmpty(this string parameterName, string value, string message = null)
        {
            if (string.IsNullOrEmpty(value))
            {
                var valueDesc = value == null ? "null" : "empty";
                throw new ArgumentException(message ?? $"Parameter {parameterName} cannot be null or empty. Got: {valueDesc}");
            }
        }

        public static void ArgumentNotNull(this string parameterName, object value)
        {
            if (value == null)
            {
                throw new ArgumentException($"Parameter {parameterName} cannot be null.");
            }
        }
        
        /// <summary>
        /// Value types are never null, so only the default check applies to them:
        /// "count".ArgumentNotDefault(0) throws, and passing -1 as defaultValue makes -1 the
        /// rejected value instead of 0.
        /// </summary>
        public static void ArgumentNotDefault<T>(this string parameterName, T value, T defaultValue = default(T))
        {
            if (value == null || value.Equals(defaultValue))
            {
                throw new ArgumentException($"Parameter {parameterName} cannot be null or default.");
            }
        }
    }
}
