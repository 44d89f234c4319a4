/*
 * Argument guards that are called on the parameter's name string. Each one throws an
 * ArgumentException naming that parameter when its check fails.
 */
using System;

namespace Morph.WebHook.ApiModels.Extensions
{
	public static class RequiresExtentions
	{
		public static void ArgumentNotNullOrEmpty(this string parameterName, string value)
		{
			if(string.IsNullOrEmpty(value))
				throw new ArgumentException($"Parameter {parameterName} cannot be null or empty. Got: { (value == null ? "null" : "empty") }");
		}

		public static void ArgumentNotNull(this string parameterName, object value)
		{
			if (value == null)
				throw new ArgumentException($"Parameter {parameterName} cannot be null.");
		}

		/// <summary>
		/// The null test runs first, so Equals is never called on null. For example, an int value
		/// of 0 throws with the default comparison, and so does any value equal to a supplied
		/// defaultValue.
		/// </summary>
		public static void ArgumentNotDefault<T>(this string parameterName, T value, T defaultValue = default)
		{
			if(value == null || value.Equals(defaultValue))
				throw new ArgumentException($"Parameter {parameterName} cannot be null or default.");
		}
	}
}
