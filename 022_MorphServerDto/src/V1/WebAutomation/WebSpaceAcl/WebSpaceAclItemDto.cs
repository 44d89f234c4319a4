/*
 * Describes one web space ACL entry with its restrictions, writing both enums as names rather than
 * numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Morph.Server.Dto.V1.WebAutomation.WebSpaceAcl;

public class WebSpaceUserRestrictionDto
{
    [JsonConverter(typeof(StringEnumConverter))]
    public WebSpaceUserRestrictionTypeDto Type { get; set; }
    
    /// <summary>
    /// A null Reason is left out of the JSON instead of written as null.
    /// </summary>
    [JsonProperty(
        NullValueHandling = NullValueHandling.Ignore
    )]
    public string? Reason { get; set; }
}

public class WebSpaceAclItemDto
{
    public string? Id { get; set; }

    /// <summary>
    /// The naming strategy lowers each role name's first letter, whereas restriction Type keeps its
    /// declared casing.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public WebSpaceAclRoleDto Role { get; set; }

    public string? Email { get; set; }

    public WebSpaceUserStateDto? State { get; set; }

    public IEnumerable<WebSpaceUserRestrictionDto>? Restrictions { get; set; }
}
