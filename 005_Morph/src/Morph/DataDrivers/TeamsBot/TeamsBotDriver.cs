using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Morph.DataDrivers.TeamsBot.Dto;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.Teams;
using Morph.DataDrivers.Common.Azure;

namespace Morph.DataDrivers.TeamsBot
{

    /// <summary>
    /// Each constructor sets up only one request service, so connector-based methods need the first
    /// constructor and GetListOfChannels needs the second.
    /// </summary>
    public sealed class TeamsBotDriver : IDisposable
    {
        private HttpClient _httpClient;
        private readonly IntegratorRequestService _graphApiIrs;
        private readonly IntegratorRequestService _teamsBotAuthenticatedApiIrs;
        private readonly CSContracts.DataConnectors.TeamsBotDataConnector _connector;
        private readonly string _msal;


        /// <summary>
        /// Initializes a new instance of the <see cref="TeamsBotDriver"/> class with the specified connector configuration.
        /// </summary>
        /// <param name="connector">The Teams Bot data connector containing authentication settings and configuration.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="connector"/> is null.</exception>
        public TeamsBotDriver(CSContracts.DataConnectors.TeamsBotDataConnector connector)
        {
            // A null connector is rejected here, so CheckConnector fails only on a driver built
            // from an MSAL string.
            this._connector = connector ?? throw new ArgumentNullException(nameof(connector));
            this._httpClient = new HttpClient();
            // Requests are authenticated with OAuth2 from the connector, throttled per its setting
            // and retried up to three times.
            this._teamsBotAuthenticatedApiIrs =
                IntegratorRequestService.ForClient(this._httpClient)
                    .ConfigureAuth(a => a.UseOAuth2(this._connector))
                    .WithThrottle(this._connector.Throttle.Value)
                    .UsingRfc2616RetryStrategy(3)
                    .WithErrorService(new TeamsErrorService());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TeamsBotDriver"/> class with the specified Teams Bot configuration.
        /// </summary>
        /// <param name="msal">The Microsoft Authentication Library configuration string.</param>
        /// <param name="clientId">The client ID of the Azure AD application.</param>
        public TeamsBotDriver(string msal, string clientId)
        {
            this._msal = msal;
            this._httpClient = new HttpClient();

            // The interactive authenticator always uses the default scopes and tenant, whatever
            // the original sign-in requested.
            var azureInteractiveAuthenticator = TeamsBotAuthenticator.BuildFrom(msal, clientId);
            // Graph calls for the channel list are not throttled, unlike the connector-based
            // requests.
            this._graphApiIrs =
                IntegratorRequestService.ForClient(this._httpClient)
                    .ConfigureAuth(a => a.UseAzureAuthenticator(azureInteractiveAuthenticator))
                    .NoThrottling()
                    .UsingRfc2616RetryStrategy(3)
                    .WithErrorService(new TeamsErrorService());
        }

        /// <summary>
        /// Gets the base URI for the Microsoft Teams API service.
        /// </summary>
        public string ServiceBaseUri => "https://graph.microsoft.com";

        /// <summary>
        /// Gets the version string for the Microsoft Teams API service.
        /// </summary>
        public string ServiceVersion => "v1.0";

        /// <summary>
        /// Sends a message to a Teams channel using the specified Teams bot action configuration.
        /// </summary>
        /// <param name="teamsBotAction">The Teams bot action containing channel, content, and message details to send.</param>
        /// <param name="token">A cancellation token to cancel the operation.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        /// <exception cref="ArgumentException">Thrown when the connector configuration is null.</exception>
        /// <exception cref="Exception">Thrown when the Teams API request fails or returns an error.</exception>
        public async Task<string> SendMessage(TeamsBotAction teamsBotAction, CancellationToken token)
        {
            this.CheckConnector();
            var contentType = teamsBotAction.ContentType;

            // A Url selection extracts the id from a Teams link, while any other type uses the
            // text value directly as the id.
            var channelId = teamsBotAction.Channel.Type == CSContracts.TeamsBotChannelSelectionType.ChannelUrl ? GetChannelIdFromUrl(teamsBotAction.Channel.GetTextValue(teamsBotAction.Module.Parameters, teamsBotAction.FirstInput, false)) : teamsBotAction.Channel.GetTextValue(teamsBotAction.Module.Parameters, teamsBotAction.FirstInput, false);

            Newtonsoft.Json.Linq.JObject body;

            if (contentType == CSContracts.TeamsBotContentType.PlainText)
            {
                // Text messages are sent as HTML after parameters are inserted into the text.
                body = new Newtonsoft.Json.Linq.JObject
                {
                    ["content"] = teamsBotAction.Module.Parameters.InsertInText(teamsBotAction.ParameterizedText, true, null),
                    ["contentType"] = "html"
                };
            }
            else
            {
                // Card messages leave content null and carry the card as a single adaptive-card
                // attachment.
                body = new Newtonsoft.Json.Linq.JObject
                {
                    ["content"] = null,
                    ["attachments"] = new Newtonsoft.Json.Linq.JArray
                    {
                        new Newtonsoft.Json.Linq.JObject
                        {
                            // The text with parameters inserted must be a JSON object, or
                            // JObject.Parse throws before any request is sent.
                            ["contentType"] = "application/vnd.microsoft.card.adaptive",
                            ["content"] = Newtonsoft.Json.Linq.JObject.Parse(teamsBotAction.Module.Parameters.InsertInText(teamsBotAction.ParameterizedText, true, null)) 
                        }
                    }
                };
            }

            // The same id fills both the team and the channel segments of the path.
            var result = await this._teamsBotAuthenticatedApiIrs
                .PostRequest($"{this.ServiceBaseUri}/{this.ServiceVersion}/teams/{channelId}/channels/{channelId}/messages")
                .WithBody(body)
                .ExecuteGetJToken(token)
            ;
            return result.ToString();
        }

        private string GetChannelIdFromUrl(string url)
        {
            // A null url throws NullReferenceException here, since the ! operator only silences
            // the warning.
            var q = url!.IndexOf('?');
            // Parsing from the '?' onward lets ParseQueryString skip the leading question mark;
            // without one, an empty collection is parsed.
            var parsedqs = System.Web.HttpUtility.ParseQueryString(q >= 0 ? url.Substring(q) : String.Empty);

            var value = parsedqs.Get("channelId");

            if (value is null)
            {
                // If there is no channelId query value, the segment after "/channel/" is used; if
                // neither is found, this returns an empty string.
                value = System.Text.RegularExpressions.Regex.Match(url, @"/channel/([^?]*)/").Groups[1].Value;
            }
            return value;
        }

        /// <summary>
        /// Gets a list of Teams channels with their display names and IDs.
        /// </summary>
        /// <returns>A list of tuples containing channel ID and display name.</returns>
        /// <exception cref="ArgumentException">Thrown when the MSAL string is empty.</exception>
        public async Task<List<Tuple<string, string>>> GetListOfChannels(CancellationToken cancellationToken)
        {
            this.CheckMsal();
            var teamsTask = await this._graphApiIrs.GetRequest("https://graph.microsoft.com/v1.0/me/joinedTeams").ExecuteGetJToken(cancellationToken);
            // Each team object is read from the "value" token; the display name is used later as a
            // prefix for channel labels.
            var teams = teamsTask.SelectTokens("value[*]").Select(a => a.ToObject<TeamsBotTeam>()).ToList();
            var output = new List<Tuple<string, string>>();

            foreach (var team in teams)
            {
                // Channels are fetched one team at a time, so the number of requests grows with
                // the number of joined teams.
                var channelsTask = await this._graphApiIrs.GetRequest($"https://graph.microsoft.com/v1.0/teams/{team.Id}/channels").ExecuteGetJToken(cancellationToken);
                // A missing "value" yields null and that team is skipped; entries with id "b!-1"
                // are excluded.
                var channels = channelsTask["value"]
                    ?.Where(a=>a["id"].Value<string>() != "b!-1")
                    .Select(a => new Tuple<string, string>(
                    a["id"].Value<string>(),
                    team.DisplayName + " - " + a["displayName"]?.Value<string>()
                )).ToList();
                if (channels != null)
                {
                    output.AddRange(channels);
                }
            }

            return output;
        }

        /// <summary>
        /// Tests the connection to Microsoft Teams by querying the users endpoint.
        /// </summary>
        /// <param name="token">A cancellation token to cancel the operation.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        /// <exception cref="ArgumentException">Thrown when the connector configuration is null.</exception>
        /// <exception cref="Exception">Thrown when the test query fails with an error other than not found.</exception>
        public async Task TestConnectionAsync(CancellationToken token)
        {
            try
            {
                this.CheckConnector();
                await this._teamsBotAuthenticatedApiIrs.GetRequest($"{ServiceBaseUri}/{ServiceVersion}/users").ExecuteGetJToken(token);
            }
            catch (Integrators.ApiException ex)
            {
                // A "Not Found" error still counts as a successful connection, since
                // authentication got through; any other API error is wrapped.
                if(ex.Message != "Not Found")
                {
                    throw new Exception("Connection failed: ", ex);
                }
            }
        }

        /// <summary>
        /// Tests the connection to Microsoft Graph API by querying the authenticated user's profile.
        /// </summary>
        /// <param name="token">A cancellation token to cancel the operation.</param>
        /// <returns>True if the connection is successful; otherwise, false.</returns>
        /// <exception cref="Exception">Thrown when the test query fails or returns no results.</exception>
        public async Task<bool> TestGraphApiConnectionAsync(CancellationToken token)
        {
            this.CheckConnector();
            // This uses the connector-authenticated service, so a driver built from an MSAL string
            // fails CheckConnector first.
            var result = await this._teamsBotAuthenticatedApiIrs.GetRequest("https://graph.microsoft.com/v1.0/me").ExecuteGetJToken(token);

            var displayName = result.SelectToken("displayName")?.Value<string>();
            // A response without a usable display name is treated as a failure rather than
            // returning false, so this method never returns false.
            if (string.IsNullOrWhiteSpace(displayName))
            {
                throw new Exception("Graph API connection test failed: No user profile returned");
            }

            return true;
        }

        private void CheckMsal()
        {
            if (string.IsNullOrWhiteSpace(this._msal))
            { 
                // The message names the field "_msal", not a constructor parameter.
                throw new ArgumentException($"The {nameof(this._msal)} parameter is empty.");
            }
        }

        private void CheckConnector()
        {
            if (this._connector is null)
            {
                throw new ArgumentException("_Connector is null.");
            }
        }

        public void Dispose()
        {
            // Clearing the field makes a second Dispose call do nothing.
            this._httpClient?.Dispose();
            this._httpClient = null;
        }
    }
}
