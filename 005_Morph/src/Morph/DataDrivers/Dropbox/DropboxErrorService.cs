/*
 * Builds an ApiException from a failed Dropbox response, taking the message from the JSON body's
 * error.tag. Known tag prefixes map to friendly text and other tags pass through unchanged. A
 * missing tag or a non-JSON body falls back to the status code's entry in KnownErrorMessages.
 */
using Morph.DataDrivers.Integrators;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Dropbox
{
	public class DropboxErrorService : IntegratorErrorService
	{
		private readonly Dictionary<string,string> errorTexts = new Dictionary<string,string>
		{
			//https://www.dropbox.com/developers/documentation/http/documentation#error-handling
			["invalid_select_admin"] = "There was an error with the Dropbox Business service.",
			["missing_select_admin"] = "There was an error with the Dropbox Business service.",
			["insufficient_space"] = "Your Dropbox storage is full.",
			["invalid_access_token"] = "The access token is invalid.",
		};

		public DropboxErrorService()
		{

		}

		protected override async Task<ApiException> FromHttpResponse(HttpResponseMessage response)
		{
			if (response.Content == null)
			{
				return await base.FromHttpResponse(response);
			}

			string errorMessage = null;

			if (response.Content != null)
			{

				// A body that is not JSON leaves deserializedObject null, so the status-code message
				// below applies.
				object deserializedObject = null;
				try
				{
					deserializedObject = Newtonsoft.Json.JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());
				}
				catch (Newtonsoft.Json.JsonException)
				{
				}
				if (deserializedObject is Newtonsoft.Json.Linq.JToken json)
				{
					var extracted = json.SelectToken("error.tag")?.ToString();
					if(!string.IsNullOrWhiteSpace(extracted))
					{
						// Matching is by prefix, so a tag such as "invalid_access_token_x" gets
						// the invalid-token text. When no key matches, FirstOrDefault returns a
						// default pair whose Value is null, and the raw tag is used below.
						var remapped = errorTexts.FirstOrDefault(x => extracted.StartsWith(x.Key));
						errorMessage = remapped.Value;
					}

					if (string.IsNullOrWhiteSpace(errorMessage))
					{
						errorMessage = extracted;
					}
				}
			}
			if (string.IsNullOrWhiteSpace(errorMessage))
			{
				// TryGetValue leaves errorMessage null when the status code has no entry, so the
				// exception can carry a null message.
				KnownErrorMessages.TryGetValue((int)response.StatusCode, out errorMessage);
			}
			return new ApiException((int)response.StatusCode, errorMessage);
		}
	}
}
