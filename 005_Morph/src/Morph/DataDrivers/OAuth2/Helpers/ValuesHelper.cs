using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Morph.DataDrivers.OAuth2.Helpers
{
	public static class ValuesHelper
	{
		/// <summary>
		/// Converts an object to a dictionary
		/// </summary>
		/// <param name="values">The values.</param>
		/// <returns></returns>
		public static Dictionary<string, string> ObjectToDictionary(object values)
		{
			if (values == null) return null;

			// Returned as the same instance, so later changes show up in the caller's dictionary.
			if (values is Dictionary<string, string> result)
			{
				return result; 
			}

			result = new Dictionary<string, string>();

			// Only string properties with non-blank values are kept, keyed by their exact property
			// name.
			foreach (var prop in values.GetType().GetRuntimeProperties())
			{
				var val = prop.GetValue(values) as string;
				if (TextExtensions.IsNotBlank(val))
				{
					result.Add(prop.Name, val);
				}
			}

			return result;
		}

		/// <summary>
		/// Merges explicit and additional values.
		/// </summary>
		/// <param name="explicitValues">The explicit values.</param>
		/// <param name="additionalValues">The additional values.</param>
		/// <returns></returns>
		public static Dictionary<string, string> Merge(Dictionary<string, string> explicitValues, Dictionary<string, string> additionalValues = null)
		{
			// Without additional values the explicit dictionary itself is returned.
			var result = explicitValues;

			if (additionalValues != null)
			{
				// Explicit values win: {state=a} merged with {state=b, foo=c} gives {state=a,
				// foo=c}.
				result = explicitValues.Concat(additionalValues.Where(x => !explicitValues.ContainsKey(x.Key)))
					.ToDictionary(x => x.Key, x => x.Value);
			}

			return result;
		}
	}
}
