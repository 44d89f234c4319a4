/*
 * Turns a failed Dataverse HTTP response into an ApiException by reading the JSON body's error
 * code and message, and falls back to the base class's per-status-code messages when the body
 * gives no usable text. The status code is always carried into the exception unchanged.
 */
namespace Morph.DataDrivers.MicrosoftDataverse;

using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class MicrosoftDataverseErrorService : Integrators.IntegratorErrorService
{
	private readonly Dictionary<string, string> knownErrorTypes = new();

	public MicrosoftDataverseErrorService()
	{
	}

	protected override async System.Threading.Tasks.Task<Integrators.ApiException> FromHttpResponse(HttpResponseMessage response)
	{
		if (response.Content == null)
		{
			return await base.FromHttpResponse(response);
		}

		string? errorMessage = null;
		if (response.Content != null)
		{
			JToken? content = null;
			try
			{
				// DeserializeObject returns object, so the cast yields null for a literal JSON
				// null body, which skips straight to the status-code fallback.
				content = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync()) as JToken;
			}
			catch (JsonException)
			{
				// A body that is not JSON leaves the status-code message to stand.
			}
			if (content != null)
			{
				var errorType = content.SelectToken("error.code")?.ToString();
				var baseError = content.SelectToken("error.message")?.ToString();
				if (!string.IsNullOrWhiteSpace(errorType))
				{
					this.knownErrorTypes.TryGetValue(errorType, out errorMessage);
				}
				// With a mapped code the result is "mapped text\nserver message"; without one it
				// is the server message alone, which may itself be empty.
				if (string.IsNullOrWhiteSpace(errorMessage))
				{
					errorMessage = baseError;
				}
				else
				{
					errorMessage = $"{errorMessage}\n{baseError}";
				}
			}

		}

		if (string.IsNullOrWhiteSpace(errorMessage))
		{
			// Looks up base-class text by numeric status, such as 404; if none exists the message
			// stays null.
			this.KnownErrorMessages.TryGetValue((int)response.StatusCode, out errorMessage);
		}
		return new Integrators.ApiException((int)response.StatusCode, errorMessage);
	}
}
