/*
 * Reports only whether a web automation gateway is configured.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.WebAutomation.Environment;

public sealed class WebAutomationGatewayDto
{
    [JsonProperty("isGatewayConfigured")]
    public bool IsGatewayConfigured { get; set; }
}
