/*
 * Turns a failed HTTP response into an ApiException that carries the status code and the best
 * message it can find. FromHttpResponse reads the body, and when it parses as JSON, ExtractMessage
 * takes error.message, error.detail or a top-level message, each flattened to one line by
 * CleanMessage. A mapped text in _knownErrors replaces the extracted message. The status-code
 * table KnownErrorMessages is used only when the body yields no text.
 */
using Morph.DataDrivers.Integrators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Morph.DataDrivers.ServiceNow;

public class ServiceNowErrorService : IntegratorErrorService
{
    /// <summary>
    /// Keyed by the extracted message text; a hit replaces that text in the exception.
    /// </summary>
    private readonly Dictionary<string, string> _knownErrors = new();

    protected override async Task<ApiException> FromHttpResponse(HttpResponseMessage response)
    {
        string message = null;
        try
        {
            var responseContent =
                await response.Content.ReadAsStringAsync();
            if (!string.IsNullOrWhiteSpace(responseContent))
            {
                // Only a JToken result is inspected, and ExtractMessage returns null for anything
                // that is not a JSON object, such as an array.
                if (JsonConvert.DeserializeObject(responseContent) is JToken content)
                {
                    var internalMessage = ExtractMessage(content);
                    if (!string.IsNullOrWhiteSpace(internalMessage))
                        _knownErrors.TryGetValue(internalMessage, out message);
                    if (string.IsNullOrWhiteSpace(message))
                        message = internalMessage;
                }
            }
        }
        catch (JsonException)
        {
            // Keep the status-code fallback below for non-JSON provider responses.
        }

        // Message is still null here when the body is empty, is not JSON or holds no usable text;
        // the status-code lookup may also leave it null.
        if (string.IsNullOrWhiteSpace(message))
            KnownErrorMessages.TryGetValue((int)response.StatusCode, out message);

        return new ApiException(
            (int)response.StatusCode,
            message);
    }

    private static string ExtractMessage(JToken content)
    {
        if (content is not JObject)
            return null;

        var error = content["error"] as JObject;
        var primaryMessage = CleanMessage(error?["message"]?.ToString());
        var detail = CleanMessage(error?["detail"]?.ToString());
        if (!string.IsNullOrWhiteSpace(detail))
        {
            // A generic placeholder adds nothing, so the detail alone is returned: message
            // "Unknown error occurred" with detail "No access" yields "No access". When message
            // and detail are equal, the message is returned once.
            if (string.IsNullOrWhiteSpace(primaryMessage) ||
                string.Equals(primaryMessage, "Unknown error occurred", StringComparison.OrdinalIgnoreCase))
                return detail;

            if (!string.Equals(primaryMessage, detail, StringComparison.OrdinalIgnoreCase))
                return primaryMessage + ": " + detail;
        }

        if (!string.IsNullOrWhiteSpace(primaryMessage))
            return primaryMessage;

        var topLevelMessage = CleanMessage(content["message"]?.ToString());
        return string.IsNullOrWhiteSpace(topLevelMessage) ? null : topLevelMessage;
    }

    private static string CleanMessage(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;

        return text
            .Replace('\r', ' ')
            .Replace('\n', ' ')
            .Replace('\t', ' ')
            .Trim();
    }
}
