/*
 * Turns a failed HTTP response into an ApiException carrying the status code and a message taken
 * from the JSON body. The body's "slug", or else its "code", is looked up in a small table of
 * known messages, and an unknown value is used as the message itself. When the body gives nothing
 * usable, the base class's per-status-code messages are used.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Morph.DataDrivers.Integrators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.Jira;

/// <summary>
/// Provides Jira-specific error handling.
/// </summary>
public class JiraErrorService : IntegratorErrorService
{
    readonly Dictionary<string, string> _knownErrorDescriptions = new()
    {
        ["Unbounded queries are not allowed. Please add a filter."] =
            "Unbounded queries are not allowed. Please add a filter.",
        ["Noun.column_not_whitelisted"] =
            "The {0} field is not whitelisted for filtering."
    };

    protected override async Task<ApiException> FromHttpResponse(HttpResponseMessage response)
    {
        if (response.Content == null)
            return await base.FromHttpResponse(response);

        string error = null;
        if (response.Content != null)
        {
            JToken json = null;
            try
            {
                // A body that can't be parsed, or whose top-level value doesn't come back as a
                // JToken, leaves json null, so the status-code fallback applies.
                json = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync()) as JToken;
            }
            catch (JsonException)
            {
            }
            if (json != null)
            {
                var errorSlug = json.SelectToken("slug")?.ToString();
                if (string.IsNullOrEmpty(errorSlug))
                    errorSlug = json.SelectToken("code")?.ToString();
                if (!string.IsNullOrWhiteSpace(errorSlug))
                    _knownErrorDescriptions.TryGetValue(errorSlug, out error);

                if (string.IsNullOrWhiteSpace(error))
                    error = errorSlug;
            }
        }

        // If KnownErrorMessages has no entry for this status either, the exception is built with a
        // null message.
        if (string.IsNullOrWhiteSpace(error))
            KnownErrorMessages.TryGetValue((int)response.StatusCode, out error);

        return new ApiException((int?)response.StatusCode, error);
    }
}
