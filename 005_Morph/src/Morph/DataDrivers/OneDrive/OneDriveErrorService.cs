using Morph.DataDrivers.Integrators;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Morph.DataDrivers.OneDrive
{
	/// <summary>
	/// Maps error replies of the Graph drive API into ApiException: the service's own text from
	/// "error.message" (or the code "error.code"), else the message known for the status.
	/// </summary>
	public class OneDriveErrorService : IntegratorErrorService
	{
		protected override async Task<ApiException> FromHttpResponse(HttpResponseMessage response)
		{
			if (response.Content == null)
				return await base.FromHttpResponse(response);

			string errorMessage = null;
			var body = await response.Content.ReadAsStringAsync();
			if (!string.IsNullOrWhiteSpace(body) && body.TrimStart().StartsWith("{"))
			{
				var json = JObject.Parse(body);
				errorMessage = json.SelectToken("error.message")?.ToString();
				if (string.IsNullOrWhiteSpace(errorMessage))
					errorMessage = json.SelectToken("error.code")?.ToString();
			}

			if (string.IsNullOrWhiteSpace(errorMessage))
				return FromHttpResponseCode((int)response.StatusCode);

			return new ApiException((int)response.StatusCode, errorMessage);
		}
	}
}
