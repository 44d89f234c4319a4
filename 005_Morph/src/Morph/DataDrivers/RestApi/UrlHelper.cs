/*
 * Builds URL-encoded query strings. The given pairs are merged into an existing query, which is
 * parsed by HttpUtility.ParseQueryString; the ToString of the parsed collection does the encoding.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Morph.DataDrivers.RestApi
{

	public static class UrlHelper
	{

		public enum NullValueHandling
		{
			Include,
			Skip
		}

		public enum RepeatedKeyHandling
		{
			Repeat,
			UseLast
		}

		public static string ToQueryString(string query, IEnumerable<KeyValuePair<string, string>> parameters, NullValueHandling nullHandling = NullValueHandling.Include, RepeatedKeyHandling repeatedHandling = RepeatedKeyHandling.Repeat)
		{
			var queryDictionary = HttpUtility.ParseQueryString(query);

			// With Skip, pairs with a null value are dropped. With Include they are kept and
			// become empty values, so key a with a null value gives a=.
			parameters = nullHandling == NullValueHandling.Include ? parameters : parameters.Where(q => q.Value != null);

			foreach (var parameterItem in parameters)
			{
				string key, value;
				key = parameterItem.Key;
				value = parameterItem.Value ?? string.Empty;

				// UseLast replaces any earlier value for the key, including one from the original
				// query. Repeat adds another value, which gives a=1&a=2.
				if (repeatedHandling == RepeatedKeyHandling.UseLast)
				{
					queryDictionary[key] = value;
				}
				else
				{
					queryDictionary.Add(key, value);
				}
			}

			return queryDictionary.ToString();
		}

		public static string ToQueryString(IEnumerable<KeyValuePair<string, string>> parameters, NullValueHandling nullHandling = NullValueHandling.Include, RepeatedKeyHandling repeatedHandling = RepeatedKeyHandling.Repeat)
		{
			return ToQueryString(string.Empty, parameters, nullHandling, repeatedHandling);
		}
	}
}
