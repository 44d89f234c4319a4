/*
 * Update request for a user group that carries just a Notes value.
 */
namespace Morph.Server.Dto.V1.IdentityManagement.Groups;

public sealed class UserGroupUpdateRequestDto
{
    public string Notes { get; set; }
}
