/*
 * A role as returned to clients: id, name, type and kind as camel-cased enum names, optional
 * permissions and notes, and a signature validity flag.
 */
using Morph.Server.Dto.V1.IdentityManagement.RolePermissionsConfiguration;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.IdentityManagement.Roles;

public class RoleDto
{
    public string RoleId { get; set; }
    public string Name { get; set; }
    [JsonConverter(typeof(StringEnumConverter), true)]
    public RoleTypeDto RoleType { get; set; }
    [JsonConverter(typeof(StringEnumConverter), true)]
    public RoleKindDto RoleKind { get; set; }
    /// <summary>
    /// Null permissions or notes are left out of the JSON instead of being written as null.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public RolePermissionsConfigurationDto Permissions { get; set; }
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? Notes { get; set; }
    [JsonProperty("isSignatureValid")]
    public bool IsSignatureValid { get; set; }
}
