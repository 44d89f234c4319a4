/*
 * Holds the success flag and headers of an HTTP response without its body; FromResponse fills both
 * from an HttpResponseMessage.
 */
using System.Net.Http;
using System.Net.Http.Headers;

namespace Morph.DataDrivers.RestApi.Model
{
	/// <summary>
	/// Результат HEAD-запроса
	/// </summary>
	
	public sealed class HeadersOnlyResult
	{
		private HttpResponseHeaders headers;
		private bool isSuccessStatusCode;

		public HeadersOnlyResult() { }

		public HttpResponseHeaders Headers
		{
			get { return headers; }
			set { headers = value; }
		}
		
		public bool IsSuccessStatusCode
		{
			get { return isSuccessStatusCode; }
			set { isSuccessStatusCode = value; }
		}

		public static HeadersOnlyResult FromResponse(HttpResponseMessage response)
		{
			// Headers is assigned by reference, so it is the same collection object the response
			// holds.
			return new HeadersOnlyResult()
			{
				IsSuccessStatusCode = response.IsSuccessStatusCode,
				Headers = response.Headers
			};
		}
	}
}
