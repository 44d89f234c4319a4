namespace Morph.Server.BusinessLogic.Clients.Keycloak;

using Newtonsoft.Json;

/// <summary>
/// The Keycloak API user model.
/// </summary>
public class KeycloakUserDto
{
    /// <summary>
    /// The user id.
    /// </summary>
    [JsonProperty("id")]
    public string Id { get; set; }

    /// <summary>
    /// The login name.
    /// </summary>
    [JsonProperty("username")]
    public string Username { get; set; }

    [JsonProperty("firstName")]
    public string FirstName { get; set; }

    [JsonProperty("lastName")]
    public string LastName { get; set; }
}
