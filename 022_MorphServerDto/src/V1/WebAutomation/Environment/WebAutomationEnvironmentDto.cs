/*
 * Bundles a space's web automation environment: gateway configuration, an optional linked web
 * space, the feature state and a permission sequence, each under a fixed camel-case JSON name.
 */
using Morph.Server.Dto.V1.Spaces;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.WebAutomation.Environment;

public sealed class WebAutomationEnvironmentDto
{
    [JsonProperty("gateway")]
    public WebAutomationGatewayDto Gateway { get; set; } = null!;

    [JsonProperty("webSpaceLink")]
    public WebSpaceLinkDto? WebSpaceLink { get; set; }

    [JsonProperty("state")]
    public SpaceFeatureStateDto State { get; set; }

    [JsonProperty("permissions")]
    public IEnumerable<WebAutomationPermissionDto> Permissions { get; set; } = null!;
}
