/*
 * Read shape of a web-response-changed poller trigger: URL mode, HTTP method, path and body on top
 * of the poller base, with TriggerType fixed to WebResponseChangedPoller.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public sealed class WebResponseChangedPollerTriggerDto : PollerTriggerDto<WebResponseChangedPollerFilterDto>
{
    public override TriggerTypeDto TriggerType => TriggerTypeDto.WebResponseChangedPoller;

    [JsonProperty("urlMode")]
    public UrlModeDto UrlMode { get; set; }

    [JsonProperty("requestMethod")]
    public WebRequestMethodDto RequestMethod { get; set; }

    [JsonProperty("requestPath")]
    public string RequestPath { get; set; }

    [JsonProperty("requestBody")]
    public string RequestBody { get; set; }
}
