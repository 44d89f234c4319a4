/*
 * Sends notifications to an ntfy server by building a JSON message and posting it through an
 * IntegratorRequestService. The constructor configures that service with basic authentication from
 * the connector (or no authorization), a per-driver throttle, a fallback retry strategy and an
 * ntfy-specific error service. SendMessage calls CreateMessage, which resolves topic, text, title
 * and buttons against the parameter collection and input dataset, then posts the result and
 * returns the response as JSON text. The driver owns its HttpClient and releases it in Dispose.
 */
using System.Text;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Integrators;
using Newtonsoft.Json.Linq;
using CSContracts =  Morph.CSContracts;

namespace Morph.DataDrivers.Ntfy;

public class NtfyDriver : IDisposable
{
    /// <summary>
    /// Not readonly because Dispose clears it.
    /// </summary>
    private HttpClient _httpClient;
    private readonly IntegratorRequestService _integratorRequestService;
    private readonly string _hostName;

    /// <summary>
    /// ExecutionAndPublication ensures a single throttle per driver instance; it is actually
    /// created during construction when the constructor reads its Value.
    /// </summary>
    private readonly Lazy<CSContracts.RateLimiting.IThrottle> _throttle = new(() =>
    {
        return new CSContracts.RateLimiting.AsyncTokenBucket(1, 5000, false);
    }, LazyThreadSafetyMode.ExecutionAndPublication);

    /// <summary>
    /// Without a connector the host name stays null and requests carry no authorization.
    /// </summary>
    public NtfyDriver(CSContracts.DataConnectors.NtfyDataConnector? connector = null)
    {
        _httpClient = new HttpClient();

        if (connector is not null)
            _hostName = connector.HostName;

        _integratorRequestService = IntegratorRequestService
            .ForClient(_httpClient)
            .ConfigureAuth(builder =>
                {
                    // Credentials are passed as delegates, so they are read from the connector
                    // whenever invoked rather than copied here.
                    if (connector is not null)
                        builder.UseBasicProvider(() => connector.Username,
                            () => connector.UserPassword);
                    else
                        builder.NoAuthorization();
                }
                    
            )
            .WithThrottle(GetThrottle().Value)
            .UsingFallbackRetryStrategy(2000, 1000, 3)
            .WithErrorService(new NtfyErrorService());
    }

    private Lazy<CSContracts.RateLimiting.IThrottle> GetThrottle()
    {
        return _throttle;
    }

    /// <summary>
    /// Sends a message based on the provided <see cref="SendNtfyMessageAction"/> to Ntfy and  returns a serialized string of the response 
    /// </summary>
    /// <returns>The http response from Ntfy</returns>
    public async Task<string> SendMessage(SendNtfyMessageAction action, CSContracts.Parameters.ParameterCollection parameters, CSContracts.MetaDataset input, CancellationToken cancellationToken)
    {
        var ntfyMessage = CreateMessage(action, parameters, input);

        // Posts to the connector's host name, or to "api" when it is null or empty.
        var response = await _integratorRequestService.PostRequest(string.IsNullOrEmpty(_hostName) ? "api" : _hostName)
            .WithBody(ntfyMessage)
            .ExecuteGetJToken(cancellationToken);

        return response.ToString();
    }

    /// <summary>
    /// Resolves all provided parameters and creates a Json object based on the message parameters. 
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="InvalidOperationException"></exception>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    private JsonCommand CreateMessage(SendNtfyMessageAction action, CSContracts.Parameters.ParameterCollection param, CSContracts.MetaDataset input)
    {
        // Topic is mandatory; title and buttons are optional.
        if (action.Topic is null)
            throw new ArgumentNullException(nameof(action.Topic));

        // Only the FirstRow and ParameterizedText content types are supported; any other value stops
        // message creation.
        var messageText = action.ContentType switch
        {
            CSContracts.NtfyMessageContentType.FirstRow => BuildMetaDataSetAsMessageText(action),
            CSContracts.NtfyMessageContentType.ParameterizedText => param.InsertInText(action.ParameterizedText),
            _ => throw new InvalidOperationException("The ContentType was not recognized.")
        };

        // Priority is sent as the enum's integer value, and markdown rendering is always enabled.
        var ntfyObject = new JObject
        (
            new JProperty("topic", action.Topic.GetTextValue(param, input)),
            new JProperty("message", messageText),
            new JProperty("priority", (int)action.Priority),
            new JProperty("markdown", true)
        );

        // A title is added only when enabled and its resolved text is non-empty.
        if (action.UseTitle)
        {
            var title = action.Title.GetTextValue(param, input);
            if (!string.IsNullOrEmpty(title))
                ntfyObject.Add(new JProperty("title", title));
        }

        // The actions array is omitted entirely when there are no buttons.
        if (action.NtfyButtons is not null && action.NtfyButtons.Count > 0)
        {
            var buttonsJarray = new JArray();
            foreach (CSContracts.Actions.NtfyButton ntfyButton in action.NtfyButtons)
            {
                var jButton = new JObject();
                jButton.Add(new JProperty("label", ntfyButton.Label.GetTextValue(param, input)));

                switch (ntfyButton.ButtonType)
                {
                    case CSContracts.NtfyButtonType.OpenUrl:
                        // An OpenUrl button becomes the ntfy "view" action with a resolved URL.
                        jButton.Add(new JProperty("action", "view"));
                        jButton.Add(new JProperty("url", ntfyButton.Url.GetTextValue(param, input)));

                        break;
                    case CSContracts.NtfyButtonType.AndroidIntent:
                        // After parameter insertion the extras text must be a JSON object; invalid
                        // JSON makes JObject.Parse throw and aborts the whole message, while blank
                        // extras are simply omitted.
                        var extras = param.InsertInText(ntfyButton.Extras);

                        jButton.Add(new JProperty("action", "broadcast"));

                        if (!string.IsNullOrWhiteSpace(extras))
                            jButton.Add(new JProperty("extras", JObject.Parse(extras)));

                        if (ntfyButton.UseIntent)
                            jButton.Add(new JProperty("intent", ntfyButton.Intent.GetTextValue(param, input)));

                        break;
                    case CSContracts.NtfyButtonType.WebRequest:
                        jButton.Add(new JProperty("action", "http"));
                        jButton.Add(new JProperty("url", ntfyButton.Url.GetTextValue(param, input)));
                        // The HTTP method string comes from the WebMethod enum value's
                        // description.
                        jButton.Add(new JProperty("method", CSContracts.Util.EnumUtil.GetEnumDescription(ntfyButton.WebMethod)));

                        // Case-insensitive keys merge headers differing only in case, the last one
                        // winning: "Accept" then "accept" leaves one entry with the second value.
                        var headers = new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
                        foreach (var header in ntfyButton.Headers)
                        {
                            headers[header.Header] = header.Value.GetTextValue(param, input);
                        }
                        jButton.Add(new JProperty("headers", JObject.FromObject(headers)));

                        // The body is always included, even when empty after parameter insertion.
                        jButton.Add(new JProperty("body", param.InsertInText(ntfyButton.WebRequestBody)));

                        break;
                    default:
                        // One unknown button type aborts the whole message rather than skipping
                        // that button.
                        throw new ArgumentOutOfRangeException($"Unknown NtfyButtonType: '{ntfyButton.ButtonType}'.");
                }

                buttonsJarray.Add(jButton);
            }
            ntfyObject.Add("actions", buttonsJarray);
        }

        return new JsonCommand(ntfyObject);
    }


    /// <summary>
    /// Resolves the provided MetaDataset to a string, with new line characters as delimiters.
    /// Each line holds the column name, followed by ": " and the value of its first record when records exist.
    /// </summary>
    /// <returns>Input text</returns>
    private string BuildMetaDataSetAsMessageText(SendNtfyMessageAction action)
    {
        var messageTextBuilder = new StringBuilder();
        // Reads column data from action.Properties, not from the input dataset; Item3 greater than
        // zero allows reading the first record.
        foreach (var field in action.Properties.Item2)
        {
            messageTextBuilder.Append(field.Name);

            if (action.Properties.Item3 > 0)
            {
                // With columns Status and Count and at least one record, the text becomes "Status:
                // Open" and "Count: 3" on separate lines; with no records only the column names
                // appear.
                messageTextBuilder.Append(": ").Append(field[0].Content);
            }

            messageTextBuilder.AppendLine();
        }

        return messageTextBuilder.ToString();
    }

    public void Dispose()
    {
        // Null-conditional call and clearing the field make a second Dispose a no-op.
        _httpClient?.Dispose();
        _httpClient = null;
    }
}
