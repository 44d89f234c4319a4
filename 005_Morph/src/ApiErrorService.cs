/*
 * Converts an HTTP error response into an ApiException carrying the numeric status and a readable
 * message. When the response has content, the body is parsed as JSON and the message is chosen in
 * this order: a known text for the fault code, the body's own error text (possibly with a prefix),
 * a text mapped from the fault code, and finally the text registered for the HTTP status. A
 * response with no content goes to the base class unchanged. The constructor fills the inherited
 * status table, and the two instance dictionaries serve the fault-code lookups.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Morph.DataDrivers.Integrators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Translates error responses returned by a webserver into readable messages.
/// </summary>
internal sealed class ApiErrorService : IntegratorErrorService
{
    public ApiErrorService() : base()
    {
        // Replaces the inherited status table, so a status not listed here, such as 404, leaves
        // the message null at the last step.
        KnownErrorMessages = new()
        {
            { (int)HttpStatusCode.UnprocessableEntity, "Unprocessable Entity" }, ///422
            { (int)HttpStatusCode.Unauthorized,        "Bad or expired access token" }, ///401
            { (int)HttpStatusCode.TooManyRequests,     "Too many requests" }, ///429
            { (int)HttpStatusCode.RequestEntityTooLarge,     "Payload Too Large" }, ///413
            { (int)HttpStatusCode.PaymentRequired,     "Out of credits" }, ///402
        };
    }

    /// <summary>
    /// Consulted only when a fault code exists and neither the fault-code table nor the error text
    /// produced a message.
    /// </summary>
    protected Dictionary<string, string> errorMessagesByCode = new Dictionary<string, string>()
    {
        { "InvalidAuthenticationToken", "Invalid access token" },
        { "ActivityLimitReached", "Too many requests" },
        { "MailboxNotEnabledForRESTAPI", "Mailbox spool has been created successfully, but API is not available. Mailbox needs up to 24 hours to become available." },
        { "OutOfCredits", "Out of credits" }
    };

    /// <summary>
    /// Checked first, so an entry here wins over any error text in the body.
    /// </summary>
    protected Dictionary<string, string> errorMessagesByFaultCode = new Dictionary<string, string>()
    {
        { StringResolver.Lookup(-1523345456), StringResolver.Lookup(-1523345499) }
    };

    /// <summary>
    /// Returns an inner error message provided by web server in an async manner.
    /// </summary>
    /// <param name="httpResponse">HttpResponseMessage</param>
    /// <returns>Returns ApiException instance.</returns>
    protected override async Task<ApiException> FromHttpResponse(HttpResponseMessage httpResponse)
    {
        if (httpResponse.Content == null)
        {
            return await base.FromHttpResponse(httpResponse);
        }

        string message = null;

        // A body that is not JSON leaves apiResponse null; JSON that is not a token yields
        // null here too.
        JToken apiResponse = null;
        try
        {
            apiResponse = JsonConvert.DeserializeObject(await httpResponse.Content.ReadAsStringAsync()) as JToken;
        }
        catch (JsonException)
        {
            apiResponse = null;
        }

        if (apiResponse != null)
        {
            // The second path is read only when the first selects no token.
            var faultCode = (apiResponse.SelectToken(StringResolver.Lookup(-1523344827)) ?? apiResponse.SelectToken(StringResolver.Lookup(-1523344846)))?.ToString();
            var errorText = apiResponse.SelectToken(StringResolver.Lookup(-1523344858))?.ToString();

            if (!string.IsNullOrWhiteSpace(faultCode) && errorMessagesByFaultCode.TryGetValue(faultCode, out var knownMessage))
            {
                message = knownMessage;
            }
            else if (!string.IsNullOrWhiteSpace(errorText))
            {
                if (errorText.IndexOf(StringResolver.Lookup(-1523344878), StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    errorText = string.Concat(StringResolver.Lookup(-1523344891), errorText);
                }
                message = errorText;
            }
            else if (faultCode != null)
            {
                // A miss leaves message null, which sends control to the status lookup below.
                errorMessagesByCode.TryGetValue(faultCode, out message);
            }
        }

        if (string.IsNullOrWhiteSpace(message))
        {
            // Example: a 429 response whose body has no usable fields yields "Too many requests";
            // an unlisted status gives a null message.
            KnownErrorMessages.TryGetValue((int)httpResponse.StatusCode, out message);
        }

        return new ApiException((int)httpResponse.StatusCode, message);
    }
}
