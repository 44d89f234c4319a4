/*
 * Converts a failed HTTP response into an ApiException whose message is built from the body's JSON
 * 'error.code' and 'error.message'. A recognised code contributes a fixed explanation placed
 * before the service's message. When nothing usable is found, the status code is looked up in the
 * inherited KnownErrorMessages table. Responses without content are handed entirely to the base
 * implementation.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using Morph.DataDrivers.Integrators;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.Teams
{
    public class TeamsErrorService : IntegratorErrorService
    {
        /// <summary>
        /// Codes listed here get their explanation placed ahead of the service's own message. Codes
        /// are matched case-sensitively.
        /// </summary>
        private readonly Dictionary<string, string> _knownCodeExplanations = new Dictionary<string, string>
        {
            ["InvalidAuthenticationToken"] = "Authentication failure. Ensure Microsoft 365 connector credentials are valid.\n\nCheck Microsoft 365 administration console for any block or suspension of one of Microsoft 365 connector account or application."
        };

        protected override async Task<ApiException> FromHttpResponse(HttpResponseMessage response)
        {
            if (response.Content == null)
                return await base.FromHttpResponse(response);

            string explanation = null;

            if(response.Content != null)
            {
                var responseContent = await response.Content.ReadAsStringAsync();

                // A body that is not JSON, or an empty body, yields null and skips this block.
                object responseObject = null;
                try
                {
                    responseObject = JsonConvert.DeserializeObject(responseContent);
                }
                catch (JsonException)
                {
                }
                // Only a parsed JToken is inspected. Missing 'error.code' or 'error.message' paths
                // yield null.
                if (responseObject is JToken data)
                {
                    var code = data.SelectToken("error.code")?.ToString();
                    var message = data.SelectToken("error.message")?.ToString();

                    if (!string.IsNullOrWhiteSpace(code))
                    {
                        this._knownCodeExplanations.TryGetValue(code, out explanation);
                    }

                    // For code 'InvalidAuthenticationToken' with message 'M', the result is the
                    // known text, a newline, then 'M'. An unknown or missing code leaves just the
                    // message.
                    if (string.IsNullOrWhiteSpace(explanation))
                    {
                        explanation = message;
                    }
                    else
                    {
                        explanation += "\n" + message;
                    }
                }
            }
            if (string.IsNullOrWhiteSpace(explanation))
            {
                // If the status code is not in this table either, explanation ends up null and the
                // exception gets a null explanation.
                this.KnownErrorMessages.TryGetValue((int)response.StatusCode, out explanation);
            }

            return new Morph.DataDrivers.Integrators.ApiException(
                (int?) response.StatusCode,
                explanation
            );
        }
    }
}
