using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Integrators;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.Pushover
{
    /// <summary>
    /// Sends notifications through the Pushover Message API (POST 1/messages.json with the connector's application
    /// token and the recipient's user key). Owns the HttpClient it creates; dispose the driver to release it.
    /// </summary>
    public class PushoverDriver : IDisposable
    {
        /// <summary>The Pushover API address the requests go to (a test points it at a server on this machine).</summary>
        internal static string ApiBaseUri { get; set; } = "https://api.pushover.net/1";

        private HttpClient _httpClient;
        private readonly IntegratorRequestService _integratorRequestService;
        private readonly PushoverDataConnector _connector;

        public PushoverDriver(PushoverDataConnector connector)
        {
            _connector = connector ?? throw new ArgumentNullException(nameof(connector));
            _httpClient = new HttpClient();
            _integratorRequestService = IntegratorRequestService
                .ForClient(_httpClient)
                .ConfigureAuth(builder => builder.NoAuthorization())
                .WithThrottle(connector.Throttle.Value)
                .UsingFallbackRetryStrategy(2000, 1000, 3)
                .WithErrorService(new PushoverErrorService());
        }

        /// <summary>
        /// Sends a message to the user (or group) key and gives the request id Pushover answers with.
        /// </summary>
        public async Task<string> SendMessage(string userKey, string title, string message, PushoverMessagePriority priority, CancellationToken token)
        {
            var form = new List<KeyValuePair<string, string>>
            {
                new("token", _connector.GetApiKey()),
                new("user", userKey),
                new("message", message),
                new("priority", priority switch { PushoverMessagePriority.Low => "-1", PushoverMessagePriority.High => "1", _ => "0" }),
            };
            if (!string.IsNullOrEmpty(title))
            {
                form.Add(new("title", title));
            }
            JToken response = await _integratorRequestService
                .PostRequest($"{ApiBaseUri}/messages.json")
                .WithBody(new ContentCommand(new FormUrlEncodedContent(form), false))
                .ExecuteGetJToken(token);
            return response.SelectToken("request")?.Value<string>();
        }

        /// <summary>
        /// Sends a test message to the recipient's user key with the connector's application token.
        /// </summary>
        public Task Test(string recipientKey, CancellationToken token)
        {
            return SendMessage(recipientKey, null, "Morph test message", PushoverMessagePriority.Normal, token);
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
            _httpClient = null;
        }

        /// <summary>
        /// A failed answer of the API carries its reasons in "errors".
        /// </summary>
        private sealed class PushoverErrorService : IntegratorErrorService
        {
            protected override async Task<ApiException> FromHttpResponse(HttpResponseMessage response)
            {
                string body = response.Content == null ? null : await response.Content.ReadAsStringAsync();
                try
                {
                    if (JToken.Parse(body ?? string.Empty).SelectToken("errors") is JArray errors)
                    {
                        return new ApiException((int)response.StatusCode, string.Join("; ", errors));
                    }
                }
                catch (Newtonsoft.Json.JsonReaderException)
                {
                }
                return await base.FromHttpResponse(response);
            }
        }
    }
}
