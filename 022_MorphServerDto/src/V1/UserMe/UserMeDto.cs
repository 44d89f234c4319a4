/*
 * Describes the current caller: authentication flag, id and names, permission list and the HTTP
 * connection the request came over.
 */
namespace Morph.Server.Dto.V1.UserMe;

public sealed class UserMeDto
{
    public string? DisplayName { get; set; }

    public string? UserId { get; set; }

    public bool IsAuthenticated { get; set; }

    public string? IdentityName { get; set; }

    public UserMePermissions[]? PermissionsList { get; set; }

    public UserMeCurrentHttpConnectionDto? CurrentHttpConnection { get; set; }
}
