/*
 * Turns a failed Exchange Online HTTP response into an ApiException. The body is read as text and,
 * if it parses as a JSON object, its "error" object supplies a primary code and message. The chain
 * of nested "innerError" objects is then walked to collect further codes and any request
 * identifiers or date. A message is built from these details, or the base class's status-code
 * mapping is used when the body carries neither code nor message. In both cases the collected
 * details are copied into the exception's Data dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Morph.DataDrivers.Integrators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.ExchangeOnline
{
    public class ExchangeOnlineErrorService : IntegratorErrorService
    {
        public ExchangeOnlineErrorService()
        {
        }
        
        protected override async Task<ApiException> FromHttpResponse(HttpResponseMessage response)
        {
            if (response == null)
            {
                // A null response is rejected before any header or body access, because
                // FirstHeader dereferences response.Headers without a check.
                throw new ArgumentNullException(nameof(response));
            }

            int code = (int)response.StatusCode;

            string body = null;
            try
            {
                // With no content, body stays null and the JSON parsing step below is skipped.
                if (response.Content != null)
                {
                    body = await response.Content.ReadAsStringAsync();
                }
            }
            catch
            {
                // Body may be unavailable for some transports; proceed with body-less error.
            }

            JObject innerError = null;
            if (!string.IsNullOrWhiteSpace(body))
            {
                try
                {
                    // A root that is not a JSON object, such as an array, also throws during
                    // parsing and is caught below. An "error" value that is a string or array
                    // becomes null through the "as" cast and is treated like a missing error.
                    var root = JObject.Parse(body);
                    innerError = root.GetValue("error", StringComparison.OrdinalIgnoreCase) as JObject;
                }
                catch (JsonException)
                {
                    // Not JSON — treat as opaque body.
                }
            }

            // GetString is null-safe, so both values are null when no structured error was found.
            string primaryCode = GetString(innerError, "code");
            string primaryMessage = GetString(innerError, "message");

            // Collect all error codes — primary one plus any nested inner errors.
            var codes = new List<string>();
            if (!string.IsNullOrWhiteSpace(primaryCode))
            {
                codes.Add(primaryCode);
            }

            // Identifiers from the response headers take precedence; the body's nested errors only
            // fill in the ones still null.
            string requestId = FirstHeader(response, "request-id");
            string clientRequestId = FirstHeader(response, "client-request-id");
            string requestDate = null;

            // Example:
            // {"error":{"code":"A","innerError":{"code":"B","innerError":{"code":"C","date":"d"}}}}
            // gives codes [A, B, C] and requestDate "d". The walk ends when GetObject finds no
            // "innerError" object, and for each identifier the first level that has the key fills
            // it.
            JObject currentInner = GetObject(innerError, "innerError");
            while (currentInner != null)
            {
                string innerCode = GetString(currentInner, "code");
                if (!string.IsNullOrWhiteSpace(innerCode))
                {
                    codes.Add(innerCode);
                }

                if (requestId == null)
                {
                    requestId = GetString(currentInner, "request-id");
                }
                if (clientRequestId == null)
                {
                    clientRequestId = GetString(currentInner, "client-request-id");
                }
                if (requestDate == null)
                {
                    requestDate = GetString(currentInner, "date");
                }
                currentInner = GetObject(currentInner, "innerError");
            }

            ApiException apiEx;
            // A code alone or a message alone is enough to build a custom message.
            if (!string.IsNullOrWhiteSpace(primaryCode) || !string.IsNullOrWhiteSpace(primaryMessage))
            {
                // Example: BuildMessage(404, "A", "Not found", "r1") returns "HTTP 404 (A): Not
                // found [RequestId: r1]".
                string message = BuildMessage(code, primaryCode, primaryMessage, requestId);
                apiEx = new ApiException(code, message);
            }
            else
            {
                apiEx = FromHttpResponseCode(code);
            }

            // Attach Exchange-specific details as Data entries so downstream handlers can inspect them.
            if (!string.IsNullOrWhiteSpace(primaryCode))
            {
                apiEx.Data["ExchangeErrorCode"] = primaryCode;
            }
            if (codes.Count > 0)
            {
                // Despite the key name, this entry holds the error codes, primary first. Using the
                // example above, it holds "A | B | C".
                apiEx.Data["ExchangeErrorMessages"] = string.Join(" | ", codes);
            }
            if (!string.IsNullOrWhiteSpace(requestId))
            {
                apiEx.Data["RequestId"] = requestId;
            }
            if (!string.IsNullOrWhiteSpace(clientRequestId))
            {
                apiEx.Data["ClientRequestId"] = clientRequestId;
            }
            if (!string.IsNullOrWhiteSpace(requestDate))
            {
                apiEx.Data["Date"] = requestDate;
            }

            return apiEx;
        }

        /// <summary>
        /// Each part after the status is appended only when non-blank, so with nothing else it
        /// returns just "HTTP 500".
        /// </summary>
        private static string BuildMessage(int statusCode, string code, string message, string requestId)
        {
            string result = $"HTTP {statusCode}";
            if (!string.IsNullOrWhiteSpace(code))
            {
                result += " (" + code + ")";
            }
            if (!string.IsNullOrWhiteSpace(message))
            {
                result += ": " + message;
            }
            if (!string.IsNullOrWhiteSpace(requestId))
            {
                result += " [RequestId: " + requestId + "]";
            }
            return result;
        }

        private static string GetString(JObject obj, string name)
        {
            // Property lookup ignores case. A missing property or a null object yields null, and a
            // non-string token is returned as its text form.
            return obj?.GetValue(name, StringComparison.OrdinalIgnoreCase)?.ToString();
        }

        private static JObject GetObject(JObject obj, string name)
        {
            // Returns null when the property is absent or is not a JSON object, and this ends the
            // innerError walk.
            return obj?.GetValue(name, StringComparison.OrdinalIgnoreCase) as JObject;
        }

        private static string FirstHeader(HttpResponseMessage response, string name)
        {
            // Only response headers are searched, not content headers. If a header repeats, the
            // first value is used.
            if (!response.Headers.TryGetValues(name, out var values))
            {
                return null;
            }
            return values.FirstOrDefault();
        }
    }
}
