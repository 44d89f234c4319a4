/*
 * Request to update a role's name, permissions and notes. The name must be 1 to 256 characters,
 * and notes may be at most 2000.
 */
using System.ComponentModel.DataAnnotations;
using Morph.Server.Dto.V1.IdentityManagement.RolePermissionsConfiguration;

namespace Morph.Server.Dto.V1.IdentityManagement.Roles;

public class RoleUpdateRequestDto
{
    [MinLength(1)]
    [MaxLength(256)]
    [Required]
    public string Name { get; set; }
    
    public RolePermissionsConfigurationDto Permissions { get; set; }
    
    [MaxLength(2000)]
    public string? Notes { get; set; }
}
