/*
 * Turns a failed Slack HTTP response into an ApiException whose message comes from Slack's error
 * code when it can. The code is mapped to readable text where it is known. Otherwise the raw code
 * is used, and if that is blank too, the base class's per-status message is used.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Morph.DataDrivers.Integrators;

namespace Morph.DataDrivers.SlackBot
{
    public class SlackBotErrorService : IntegratorErrorService
    {
        /// <summary>
        /// Readable text for a few Slack error codes. Any other code is passed through unchanged.
        /// </summary>
        private readonly Dictionary<string, string> _knownSlackApiErrorMessages = new()
        {
            ["not_authed"] = "No authentication token provided",
            ["invalid_auth"] = "Invalid authentication token",
            ["account_inactive"] = "Authentication token is for a deleted user or team",
            ["invalid_arguments"] = "Arguments passed are invalid",
        };
        
        protected override async Task<ApiException> FromHttpResponse(HttpResponseMessage response)
        {
            // Without a body there is nothing to parse, so the base class builds the exception.
            if (response.Content == null)
            {
                return await base.FromHttpResponse(response);
            }

            // The message starts as the HTTP reason phrase, which is replaced whenever an error
            // code is found.
            string responseText = response.ReasonPhrase;
            string errorCode = null;
            if (response.Content != null)
            {
                object responseObject = null;
                try
                {
                    // A body that is not JSON is ignored, and the reason phrase is kept.
                    responseObject = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());
                }
                catch (JsonException)
                {
                }
                if (responseObject is JToken responseJToken)
                {
                    // The "error" field is read only when the reason phrase is "OK", which matches
                    // Slack's 200-with-error replies. Otherwise the path "foo" is read.
                    errorCode = responseJToken.SelectToken(responseText == "OK" ? "error" : "foo")?.ToString();
                    if (!string.IsNullOrWhiteSpace(errorCode))
                    {
                        // TryGetValue sets responseText to null for an unknown code. For example,
                        // "channel_not_found" is not in the map, so the next step uses the raw
                        // code as the message.
                        _knownSlackApiErrorMessages.TryGetValue(errorCode, out responseText);
                    }
                    if (string.IsNullOrWhiteSpace(responseText))
                    {
                        responseText = errorCode;
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(responseText))
            {
                // This step is reached when neither the reason phrase nor an error code gave any
                // text.
                KnownErrorMessages.TryGetValue((int)response.StatusCode, out responseText);
            }

            return new ApiException((int?)response.StatusCode, responseText);
        }
    }
}
