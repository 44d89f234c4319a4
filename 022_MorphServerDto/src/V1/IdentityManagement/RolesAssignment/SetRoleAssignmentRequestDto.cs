/*
 * Sets role assignments by role id. MinLength rejects an empty array but lets a null array
 * through.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.IdentityManagement.RolesAssignment;

public class SetRoleAssignmentRequestDto
{
    [MinLength(1, ErrorMessage = "At least one role is required.")]
    public string[] RoleIds { get; set; }
}
