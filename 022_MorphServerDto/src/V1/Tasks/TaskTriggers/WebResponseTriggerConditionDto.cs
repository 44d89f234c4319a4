/*
 * One web-response trigger condition; Type selects which of the other fields apply, as the poller
 * filter's validation checks.
 */
using Morph.Server.Dto.Common;

using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public sealed class WebResponseTriggerConditionDto
{
    [JsonProperty("type")]
    public TriggerConditionTypeDto Type { get; set; }

    [JsonProperty("responseStatus")]
    public ResponseStatusDto? ResponseStatus { get; set; }

    [JsonProperty("headerName")]
    public string HeaderName { get; set; }

    [JsonProperty("bodyStatus")]
    public BodyStatusDto? BodyStatus { get; set; }

    [JsonProperty("path")]
    public string Path { get; set; }

    [JsonProperty("missingBehavior")]
    public MissingBehaviorDto MissingBehavior { get; set; }

    [JsonProperty("text")]
    public string Text { get; set; }

    [JsonProperty("textPresence")]
    public TextPresenceConditionDto? TextPresence { get; set; }

    /// <summary>
    /// Defaults to ToDifferent when the JSON omits changeType.
    /// </summary>
    [JsonProperty("changeType")]
    public ChangeTypeDto ChangeType { get; set; } = ChangeTypeDto.ToDifferent;

    /// <summary>
    /// When the JSON omits statusCodeMap, this instance built with null and TriggerActionDto.Fire
    /// stays in place instead of null.
    /// </summary>
    [JsonProperty("statusCodeMap")]
    public DefaultDictionary<HttpCodeGroupDto, TriggerActionDto> StatusCodeMap { get; set; } = new(null, TriggerActionDto.Fire);
}
