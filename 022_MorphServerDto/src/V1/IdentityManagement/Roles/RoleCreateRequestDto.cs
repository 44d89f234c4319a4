/*
 * Request to create a role. The name must be 1 to 256 characters; the type is required; the source
 * role id, permissions and notes are optional, with notes capped at 2000 characters.
 */
using System.ComponentModel.DataAnnotations;
using Morph.Server.Dto.V1.IdentityManagement.RolePermissionsConfiguration;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.IdentityManagement.Roles;

public class RoleCreateRequestDto
{
    [MinLength(1)]
    [MaxLength(256)]
    [Required]
    public string Name { get; set; }
    
    /// <summary>
    /// Read and written as a camel-cased enum name.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter), true)]
    [Required]
    public RoleTypeDto RoleType { get; set; }

    public string? InitFromRoleId { get; set; }
    
    public RolePermissionsConfigurationDto Permissions { get; set; }
    
    [MaxLength(2000)]
    public string? Notes { get; set; }
}
