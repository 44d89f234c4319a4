using System;

namespace Morph.Server.Dto.V1.IdentityManagement.Roles;

/// <summary>
/// The optional parts of a role a client asks to be included (the include query value, e.g.
/// "notes,permissions").
/// </summary>
[Flags]
public enum RoleSegmentDto
{
    None = 0,
    Notes = 1,
    Permissions = 2
}
