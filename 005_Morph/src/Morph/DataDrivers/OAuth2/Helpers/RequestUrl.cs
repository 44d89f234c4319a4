using System.Collections.Generic;
using System.Linq;

namespace Morph.DataDrivers.OAuth2.Helpers
{
	/// <summary>
	/// Helper to create OAuth query strings
	/// </summary>
	public class RequestUrl
	{
		private readonly string _url;

		/// <summary>
		/// Creates new RequestUrl helper
		/// </summary>
		/// <param name="baseUrl">The base URL.</param>
		public RequestUrl(string baseUrl)
		{
			this._url = baseUrl;
		}


		/// <summary>
		/// Creates url with given query string values
		/// </summary>
		/// <param name="values">Query string values</param>
		public string Create(object values)
		{
			// A Dictionary<string, string> argument is used as the same instance.
			var dict = ValuesHelper.ObjectToDictionary(values);

			// With no values the base URL comes back unchanged, with no query appended.
			if (dict == null || !dict.Any())
			{
				return this._url;
			}

			return UrlQueryBuilder.AppendQuery(this._url, dict);
		}
	}
}
