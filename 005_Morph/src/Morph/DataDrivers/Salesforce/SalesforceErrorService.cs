/*
 * Turns a failed Salesforce HTTP response into an ApiException that carries the status code and a
 * readable message. The message is chosen in order. First comes a numeric errorCode in the JSON
 * body, looked up in the static ErrorCodes table. Otherwise a non-blank overrideMessage from the
 * body is used. Last, the HTTP status code is looked up in the inherited KnownErrorMessages table.
 * If every step fails, the message stays null.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Morph.DataDrivers.Integrators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.Salesforce
{
  public class SalesforceErrorService : IntegratorErrorService
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public SalesforceErrorService()
    {
      // Keyed by HTTP status code and consulted only after the body gives no message; for example,
      // a 401 with an unhelpful body gets "Expired access/refresh token".
      this.KnownErrorMessages = new System.Collections.Generic.Dictionary<int, string>
      {
        [401] = "Expired access/refresh token",
        [596] = "Object absent or not supported",
        [500] = "Internal server error",
        [415] = "Assembly operation not supported",
      };
    }

    /// <summary>
    /// Keyed by the errorCode number read from the response body, not by HTTP status, and shared by
    /// every instance.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<int, string> ErrorCodes = new System.Collections.Generic.Dictionary<int, string>
    {
      [10000] = "Object Not Found",
      [10001] = "Object Not Queryable",
      [10002] = "Object Read Uses Tooling API",
      [10003] = "Object Property Not Found",
      [10004] = "Field Not Queryable",
      [10005] = "Unsupported Object Type For Aggregation",
      [10006] = "Relationship Not Found",

      [20000] = "Generic Error",
      [20001] = "Salesforce Error",
      [20002] = "Not Supported",

      [40004] = "Not Authorized",
      [40000] = "Invalid Filter",
      [40001] = "Duplicate Alias",
      [40002] = "Invalid Expression",
      [40003] = "Unsupported Functionality",

      [30000] = "No Selectable Fields",
      [30001] = "Order By Field Not Selected",
      [30002] = "Invalid Group By",
      [30003] = "Type Missmatch",
      [30004] = "Forced Fallback API",

      [50100] = "Mapping Composite Operation Insert Error",
      [50200] = "Mapping Composite Operation Update Error",
      [50300] = "Mapping Composite Operation Delete Error",

    };


    protected override async Task<ApiException> FromHttpResponse(HttpResponseMessage response)
    {
      // A response without a body skips all parsing and goes to the base class conversion.
      if (response.Content == null)
      {
        return await base.FromHttpResponse(response);
      }

      var message = default(string);

      if (response.Content != null)
      {
        // A body that is not JSON, or a JSON scalar, yields null and falls through to the
        // status-code lookup.
        JToken jsonErrorData = null;
        try
        {
          jsonErrorData = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync()) as JToken;
        }
        catch (JsonException)
        {
        }

        if (jsonErrorData != null)
        {
          var errorCodeToken = jsonErrorData.SelectToken("errorCode")?.ToString();

          // When errorCode parses as an int, overrideMessage is never read, even if the code is
          // missing from ErrorCodes; a non-numeric errorCode falls through to the override branch.
          if (errorCodeToken != null && int.TryParse(errorCodeToken, out var errorCode))
          {
            ErrorCodes.TryGetValue(errorCode, out message);
          }
          else
          {
            var overrideMessageToken = jsonErrorData.SelectToken("overrideMessage")?.ToString();

            if (!string.IsNullOrWhiteSpace(overrideMessageToken))
            {
              // Only leading whitespace and line breaks are stripped; trailing ones are kept.
              message = overrideMessageToken.TrimStart('\n', '\t', '\r', ' ');
            }
          }
        }
      }

      if (string.IsNullOrWhiteSpace(message))
      {
        KnownErrorMessages.TryGetValue((int)response.StatusCode, out message);
      }

      return new ApiException((int?)response.StatusCode, message);
    }
  }
}
