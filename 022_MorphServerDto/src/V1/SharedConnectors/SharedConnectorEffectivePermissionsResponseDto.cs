/*
 * Whether a write password is required, plus the user's effective permissions, which start as an
 * empty list.
 */
using System.Collections.Generic;

namespace Morph.Server.Dto.V1.SharedConnectors;

public sealed class SharedConnectorEffectivePermissionsResponseDto
{
    public bool IsWritePasswordRequired { get; set; }

    public List<string> UserEffectivePermissions { get; set; } = new();
}
