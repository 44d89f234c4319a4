/*
 * Describes one webhook endpoint in the gateway: queue and progress counts, quota use, push and
 * pull times, URL, type and trigger info. It also holds an optional reactive configuration saying
 * what to do when a push arrives.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Admin.WebHookGateway;

public class WebHookEndpointItemDto
{
    public string Id { get; set; }

    public string Name { get; set; }

    public int Queue { get; set; }

    public int InProgress { get; set; }

    public int QuotaUsage { get; set; }

    public DateTime? LastPushed { get; set; }
    public DateTime? LastPulled { get; set; }

    public string Url { get; set; }

    public WebHookEndpointTypeDto WebhookType { get; set; }

    public TriggerWebhookInfoDto TriggerInfo { get; set; }

    public ReactiveEndpointConfigurationDto ReactiveEndpointConfiguration { get; set; }
}

public class ReactiveEndpointConfigurationDto
{
    public OnPushReceivedActionEnum OnPushReceivedAction { get; set; }

    /// <summary>
    /// When BoundTask is null, the key is left out of the JSON rather than written as null.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public BoundTaskDto BoundTask { get; set; }
}
