using System.Net.Http;
using System.Threading.Tasks;
using Morph.DataDrivers.Integrators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.GoogleApi;

/// <summary>
/// Handles HTTP error responses. It parses the JSON response body and gets the error message from it.
/// </summary>
public class GoogleSharedErrorService : IntegratorErrorService
{
	/// <summary>
	/// Initializes a new instance of the <see cref="GoogleSharedErrorService"/> class.
	/// </summary>
	public GoogleSharedErrorService()
	{
	}

	async protected override Task<ApiException> FromHttpResponse(HttpResponseMessage response)
	{
		if (response.Content == null)
		{
			return await base.FromHttpResponse(response);
		}

		string message = response.ReasonPhrase;
		if (response.Content != null)
		{
			// A body that is not JSON, or that deserializes to null or a non-token value, skips
			// extraction, leaving the reason phrase.
			object responseObject = null;
			try
			{
				responseObject = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());
			}
			catch (JsonException)
			{
			}
			if (responseObject is JToken jToken)
			{
				// Only the first entry of error.errors is used; a missing path yields null rather
				// than throwing.
				string tmpMessage = jToken.SelectToken("error.errors[0].message")?.ToString();
				if (!string.IsNullOrWhiteSpace(tmpMessage))
				{
					message = tmpMessage;
				}
			}
		}

		// Falls back to the status-code table; if absent, message stays null.
		if (string.IsNullOrWhiteSpace(message))
		{
			KnownErrorMessages.TryGetValue((int)response.StatusCode, out message);
		}

		return new ApiException((int)response.StatusCode, message);
	}
}
