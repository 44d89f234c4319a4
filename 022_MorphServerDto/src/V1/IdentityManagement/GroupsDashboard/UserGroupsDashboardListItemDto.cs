/*
 * One group row on the dashboard. It has the same six fields and JSON keys as UserGroupDto, so
 * both shapes must change together.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.IdentityManagement.GroupsDashboard;

public sealed class UserGroupsDashboardListItemDto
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
    /// Written as a camel-cased enum name, matching UserGroupDto.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter), true)]
    [JsonProperty("userGroupState")]
    public UserGroupStateDto UserGroupState { get; set; }

    [JsonProperty("isSignatureValid")]
    public bool IsSignatureValid { get; set; }
}
