/*
 * A user group as sent over JSON, with camelCase keys fixed by JsonProperty, so renaming a
 * property does not change the wire format.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.IdentityManagement.Groups;

public class UserGroupDto
{
    [JsonProperty("groupId")]
    public string GroupId { get; set; }

    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    [JsonProperty("idPDefinition")]
    public IdPDefinitionDto IdPDefinition { get; set; }

    [JsonProperty("notes")]
    public string Notes { get; set; }

    /// <summary>
    /// Passing true to StringEnumConverter writes the state as a camel-cased enum name rather than
    /// as its number.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter), true)]
    [JsonProperty("userGroupState")]
    public UserGroupStateDto UserGroupState { get; set; }

    [JsonProperty("isSignatureValid")]
    public bool IsSignatureValid { get; set; }
}
