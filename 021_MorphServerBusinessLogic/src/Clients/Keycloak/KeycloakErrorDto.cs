namespace Morph.Server.BusinessLogic.Clients.Keycloak;

using Newtonsoft.Json;

/// <summary>
/// The Keycloak API error returned when the status code is an error.
/// </summary>
public class KeycloakErrorDto
{
    /// <summary>
    /// The error message.
    /// </summary>
    [JsonProperty("error", Required = Required.Always)]
    public string Error { get; set; }
}
