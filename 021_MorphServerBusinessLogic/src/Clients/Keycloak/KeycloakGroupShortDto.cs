namespace Morph.Server.BusinessLogic.Clients.Keycloak;

using Newtonsoft.Json;

/// <summary>
/// The Keycloak API group model as user group lists return it.
/// </summary>
public class KeycloakGroupShortDto
{
    /// <summary>
    /// The group id.
    /// </summary>
    [JsonProperty("id")]
    public string Id { get; set; }

    /// <summary>
    /// The group name.
    /// </summary>
    [JsonProperty("name")]
    public string Name { get; set; }
}
