/*
 * Wraps the Slack Web API for sending bot messages. The constructor builds one request service on
 * a single HttpClient, with OAuth2 auth, throttling, retries and Slack-aware error detection. It
 * also builds a paginated conversations.list query on top of that service. SendMessage lists every
 * visible channel to turn a channel name into an id, then posts to chat.postMessage. Test calls
 * auth.test to check the credentials. Dispose releases the HttpClient that both helpers were built
 * on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Common.Uri;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.SlackBot.Dto;
using Morph.FSContracts;

namespace Morph.DataDrivers.SlackBot
{
    public class SlackBotDriver : IDisposable
    {
        /// <summary>The Slack Web API address the requests go to (a test points it at a server on this machine).</summary>
        internal static string ApiBaseUri { get; set; } = "https://slack.com/api";

        /// <summary>
        /// Not readonly because Dispose sets it to null after disposing it.
        /// </summary>
        HttpClient _httpClient;
        private readonly IntegratorRequestService _integratorRequestService;
        private readonly QueryExecutor _integratorPaginator;

        public SlackBotDriver(SlackBotDataConnector dataConnector)
        {
            _httpClient = new HttpClient();
            _integratorRequestService = IntegratorRequestService
                .ForClient(_httpClient)
                .ConfigureAuth(builder => builder.UseOAuth2(dataConnector))
                .WithThrottle(dataConnector.Throttle.Value)
                .UsingFallbackRetryStrategy(2000, 1000, 3)
                .WithCustomErrorDetection(response =>
                {
                    // Slack can answer a failed call with a success status and "ok": false in the
                    // body. A response therefore counts as an error unless its status is a success
                    // and "ok" is true. A missing or null "ok" also counts as an error. The body
                    // is read synchronously here.
                    if (!response.IsSuccessStatusCode) return true;
                    var jToken = (JToken)JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                    return !(jToken?.SelectToken("ok")?.Value<bool>() ?? false);
                })
                .WithErrorService(new SlackBotErrorService());
            
            // Builds the URL for each page from the query context, so the cursor stored by the
            // continuation below shapes the next request.
            _integratorPaginator = QueryExecutor.Create(_integratorRequestService)
                .PerformActionOnGetRequestUrl(context =>
                {
                    var queryString = new StringBuilder();
                    var queryArgs = new List<(string key, string value)>();
                    // The cursor is read from the Start argument, where the continuation below
                    // writes the next cursor.
                    var cursor = context.QueryArgs[QueryArg.Start];
                    // On the first page Start holds no cursor, so the request carries only types
                    // and limit, at up to 200 channels per page.
                    if (!string.IsNullOrWhiteSpace(cursor))
                    {
                        queryArgs.Add(("cursor", cursor));
                    }
                    queryArgs.Add(("types", "public_channel,private_channel"));
                    queryArgs.Add(("limit", 200.ToString()));
                    QueryArgs.BuildQueryString(queryString, queryArgs.ToArray());
                    return $"{ApiBaseUri}/conversations.list{queryString}";
                })
                .ContinueWhile(
                    (context, token) => !string.IsNullOrWhiteSpace(token.SelectToken("response_metadata.next_cursor")?.Value<string>()),
                    (context, token) => context.QueryArgs[QueryArg.Start] = token.SelectToken("response_metadata.next_cursor")?.Value<string>());
        }

        /// <summary>
        /// Sends a message to a Slack channel
        /// </summary>
        public async Task<string> SendMessage(SlackBotAction slackBotAction, CancellationToken token)
        {
            var channelName = slackBotAction.Channel.GetTextValue(slackBotAction.Module.Parameters, slackBotAction.FirstInput, true);
            // Every call lists all channels again, which takes one request per 200 channels.
            var channels = await GetListOfChannels(token);
            // The match is an exact, case-sensitive comparison with Name, and the first matching
            // channel wins.
            var channel = channels.FirstOrDefault(i => i.Name == slackBotAction.Channel.GetTextValue(slackBotAction.Module.Parameters, slackBotAction.FirstInput, true));
            if (channel == null)
            {
                // Raised when no channel the bot can see has that name.
                throw new Exception($"Channel #{channelName} not found");
            }
            // Slack is sent the channel id, not the name, which is why the lookup above is needed.
            var body = new JObject(
                new JProperty("channel", channel.Id),
                new JProperty("text", slackBotAction.Message.GetTextValue(slackBotAction.Module.Parameters, slackBotAction.FirstInput, false)));
            var response = await _integratorRequestService
                .PostRequest($"{ApiBaseUri}/chat.postMessage")
                .AsjSon(body)
                .ExecuteGetJToken(token);
            // Returns the "ts" of the posted message, or null when the response has none.
            return response.SelectToken("ts")?.Value<string>();
        }

        /// <summary>
        /// Gets a list of public and private channels that the bot can see.
        /// </summary>
        public async Task<List<SlackChannel>> GetListOfChannels(CancellationToken cancellationToken)
        {
            // Each page's "channels" array becomes SlackChannel objects, and paging also stops
            // when a page yields no channels.
            var channels = await new IntegratorPaginationBuilder<SlackChannel, IList<SlackChannel>>(_integratorPaginator)
                .ProcessResponse(responseToken => responseToken.SelectToken("channels")?.ToObject<SlackChannel[]>())
                .ContinueUntil((context, channels, token) => channels.Count == 0)
                .UpdateStartStateTo(context => context.QueryArgs[QueryArg.Start]);
            return new List<SlackChannel>(channels);
        }
        
        /// <summary>
        /// Tests connectivity to Slack based on credentials in data connector.
        /// </summary>
        public async Task Test(CancellationToken token)
        {
            var testResult = await _integratorRequestService.PostRequest($"{ApiBaseUri}/auth.test").NoBody().ExecuteGetJToken(token);
            // A missing "ok" is treated as a failure, and Slack's "error" code is placed in the
            // exception message.
            if (!(testResult.SelectToken("ok")?.Value<bool>() ?? false))
            {
                throw new Exception($"Unable to test the connection to Slack. Message: {testResult.SelectToken("error")?.Value<string>()}");
            }
        }
        
        public void Dispose()
        {
            _httpClient?.Dispose();
            // Setting the field to null makes a second Dispose call do nothing.
            _httpClient = null;
        }
    }
}
