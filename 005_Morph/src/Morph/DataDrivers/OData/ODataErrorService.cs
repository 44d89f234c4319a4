using Morph.DataDrivers.Integrators;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Morph.DataDrivers.OData
{
    /// <summary>
    /// An error service for OData connector
    /// </summary>
    public class ODataErrorService : IntegratorErrorService
    {
        /// <summary>
        /// Friendly text messages for known error codes returned by a target OData server API
        /// </summary>
        readonly Dictionary<string, string> ErrorCodeMessages = new Dictionary<string, string>
        {
            { "Request_BadRequest", "Bad request"},
        };

        /// <summary>
        /// Class' default constructor
        /// </summary>
        public ODataErrorService() : base()
        {
        }

        /// <summary>
        /// Parses a service error response received from an OData service
        /// </summary>
        /// <param name="response">An HTTP response that the service returned</param>
        protected override async Task<ApiException> FromHttpResponse(HttpResponseMessage response)
        {
            // With no content there is nothing to parse, so the base class handles the reply on
            // its own.
            if (response.Content == null)
            {
                return await base.FromHttpResponse(response);
            }

            string message = null;

            // Getting response content
            if (response.Content != null)
            {
                var content = await response.Content.ReadAsStringAsync();

                // Parsing JSON and trying to fish out something that looks relevant
                JToken contentObject = null;
                try
                {
                    contentObject = JsonConvert.DeserializeObject(content) as JToken;
                }
                catch (JsonException)
                {
                }
                if (contentObject != null)
                {
                    var code = ExtractErrorCode(contentObject);

                    // Known code - trying to beautify message
                    if (!string.IsNullOrWhiteSpace(code))
                        ErrorCodeMessages.TryGetValue(code, out message);

                    // Message is not beautified - using the raw error code
                    if (string.IsNullOrWhiteSpace(message))
                    {
                        // An unknown code is shown as-is; if the code is null, message stays null
                        // and the status-code text is used.
                        message = code;
                    }
                }
            }

            // If failed to fish out message from JSON, using the known status code
            if (string.IsNullOrWhiteSpace(message))
            {
                // If the status has no entry, message stays null and the exception carries no
                // text.
                KnownErrorMessages.TryGetValue((int)response.StatusCode, out message);
            }

            return new ApiException((int)response.StatusCode, message);
        }

        /// <summary>
        /// Tries three JSON paths in a fixed order and returns the first non-empty one, so when a
        /// reply holds both "message.value" and "error.value.message", the first wins. Indexing a
        /// JToken that is a JValue (for example, a bare string reply) throws rather than returning
        /// null.
        /// </summary>
        static string ExtractErrorCode(JToken jToken)
        {
            if (jToken == null)
            {
                return null;
            }

            var code = ((jToken["message"] as JObject)?["value"] as JValue)?.ToString();
            if (!string.IsNullOrEmpty(code))
            {
                return code;
            }

            code = ((jToken["error"] as JObject)?["value"] as JObject)?["message"]?.ToString();
            if (!string.IsNullOrEmpty(code))
            {
                return code;
            }

            code = ((jToken["message"] as JObject)?["value"] as JObject)?["message"]?.ToString();
            if (!string.IsNullOrEmpty(code))
            {
                return code;
            }

            return null;
        }
    }
}
