namespace Morph.Server.BusinessLogic.Clients.Keycloak;

using Newtonsoft.Json;

/// <summary>
/// The Keycloak API group model.
/// </summary>
public class KeycloakGroupDto : KeycloakGroupShortDto
{
    /// <summary>
    /// The subgroup count.
    /// </summary>
    [JsonProperty("subGroupCount")]
    public int SubGroupCount { get; set; }
}
