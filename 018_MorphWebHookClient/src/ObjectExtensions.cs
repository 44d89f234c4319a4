/*
 * Flattens an object's public properties into a dictionary from property name to string value, and
 * joins collection values with commas.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Morph.WebHook.Client
{
	public static class ObjectExtensions
	{
		public static Dictionary<string, string> ToDictionary(this object obj)
		{
			if (obj == null)
			{
				return null;
			}

			var result = obj.GetType()
				.GetProperties()
				.ToDictionary(k => k.Name, v => GetValueAsString(v?.GetValue(obj, null)));

			return result;
		}

		internal static string GetValueAsString(object o)
		{
			// Covariance matches only reference-type elements, so a List<int> falls through to
			// ToString, and a string is not split into characters.
			if (o is IEnumerable<object> enumerable)
			{
				return string.Join(",", enumerable);
			}

			return o?.ToString();
		}
	}
}
