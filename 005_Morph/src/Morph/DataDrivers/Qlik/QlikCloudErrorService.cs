/*
 * Turns a failed Qlik Cloud HTTP response into an ApiException carrying the status code. The
 * message is picked in order: error messages from the JSON body, the raw body text when it is not
 * JSON, the reason phrase, then a known message for the status code.
 */
using Morph.DataDrivers.Integrators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Qlik {
	public class QlikCloudErrorService : IntegratorErrorService {

        protected override async Task<ApiException> FromHttpResponse(HttpResponseMessage response) {
            // Without content, the base class builds the exception.
            if (response.Content == null)
                return await base.FromHttpResponse(response);
            var responseMessage = response.ReasonPhrase;
            if (response.Content != null) {
                var resContent = await response.Content.ReadAsStringAsync();
                try {
                    var message = JsonConvert.DeserializeObject(resContent) as JToken;
                    if (message != null) {
                        // Collects the message of each entry in a top-level "errors" array; two
                        // entries become two lines joined by a newline.
                        var tokens = message.SelectTokens("errors[*].message").ToArray();
                        if (tokens.Any()) {
                            responseMessage = string.Join(System.Environment.NewLine, tokens.Select(a => a.Value<string>()));
                        }
                    }
                } catch (JsonReaderException) {
                    if (!string.IsNullOrWhiteSpace(resContent))
                        //if the message weren't a valid json, but the resContent contains
                        //a meaningfull text e.g.: html content, or an exception, it is better, than sending a 404 like error message.
                        responseMessage = resContent.Trim(' ', '\n', '\r');
                }
            }
            // The known-message lookup is keyed by the numeric status code and runs only when
            // nothing above produced text.
            if (string.IsNullOrWhiteSpace(responseMessage))
                KnownErrorMessages.TryGetValue((int)response.StatusCode, out responseMessage);

            return new ApiException((int)response.StatusCode, responseMessage);
        }
    }
}
