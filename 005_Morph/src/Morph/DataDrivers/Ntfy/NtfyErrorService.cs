using System.Threading.Tasks;
using Morph.DataDrivers.Integrators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.Ntfy
{
	/// <summary>
	/// Turns error replies from the ntfy service into ApiException, preferring the reply's own
	/// error text over generic messages.
	/// </summary>
	public class NtfyErrorService : IntegratorErrorService
	{

		/// <summary>
		///     Creates instance of ApiException from HttpResponseMessage
		/// </summary>
		/// <param name="response">The HTTP response message.</param>
		protected override async Task<ApiException> FromHttpResponse(System.Net.Http.HttpResponseMessage response)
		{
			// Replies without a body are left to the base class handling.
			if (response.Content == null)
			{
				return await base.FromHttpResponse(response);
			}
			string msg = response.ReasonPhrase;
			if (response.Content != null)
			{
				string str = await response.Content.ReadAsStringAsync();
				try
				{
					if (JsonConvert.DeserializeObject(str) is JToken tok)
					{
						// A JSON reply with no "error" field leaves msg null, which sends it to
						// the known-message lookup below.
						msg = (string)tok.SelectToken("error");
					}
				}
				catch (JsonReaderException)
				{ // the response is not JSON
					if (!string.IsNullOrWhiteSpace(str))
					{
						// Only spaces and line breaks are trimmed; tabs stay.
						msg = str.Trim(' ', '\n', '\r');
					}
				}
			}
			// if still empty, let's try to get a known message
			if (string.IsNullOrWhiteSpace(msg))
			{
				KnownErrorMessages.TryGetValue((int)response.StatusCode, out msg);
			}
			return new ApiException(
				(int)response.StatusCode,
				msg);
		}
	}
}
