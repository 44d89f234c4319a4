/*
 * Turns an HTTP error response into an ApiException that carries the numeric status code and a
 * message. With no content, it defers to the base service. Otherwise it starts from the reason
 * phrase and replaces it with a string read from the JSON body, when the body parses and that
 * string is not blank.
 */
using Morph.DataDrivers.Integrators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Net.Http;
using System.Threading.Tasks;

internal sealed class ApiExceptionFactory : IntegratorErrorService
{
    public ApiExceptionFactory()
    {

    }

    /// <inheritdoc/>
    protected override async Task<ApiException> FromHttpResponse(HttpResponseMessage response)
    {
        ApiException exception;
        if (response.Content == null)
        {
            exception = await base.FromHttpResponse(response);
        }
        else
        {
            string message = response.ReasonPhrase;
            // A body that is not JSON, or a JSON value that is not a token, leaves jToken null and
            // keeps the reason phrase.
            Newtonsoft.Json.Linq.JToken jToken = null;
            try
            {
                jToken = Newtonsoft.Json.JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync()) as Newtonsoft.Json.Linq.JToken;
            }
            catch (Newtonsoft.Json.JsonException)
            {
            }
            if (jToken != null)
            {
                // The path comes from a lookup. A missing token gives null through the conditional
                // access, and a blank one fails the whitespace test, so in both cases the reason
                // phrase stands.
                string text = jToken.SelectToken(StringResolver.Lookup(-1523344858))?.ToString();
                if (!string.IsNullOrWhiteSpace(text))
                {
                    message = text;
                }
            }
            // HttpStatusCode is cast to its integer value, so a 404 response yields an
            // ApiException with code 404.
            exception = new Morph.DataDrivers.Integrators.ApiException((int)response.StatusCode, message);
        }
        return exception;
    }
}
