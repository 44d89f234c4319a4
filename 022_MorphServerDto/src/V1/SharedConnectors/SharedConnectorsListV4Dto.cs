/*
 * V4 connector list: a password-required flag, the connectors and the user's permissions, with
 * both lists starting empty.
 */
using System.Collections.Generic;

namespace Morph.Server.Dto.V1.SharedConnectors;

public sealed class SharedConnectorsListV4Dto
{
    public bool IsWritePasswordRequired { get; set; }

    public List<SharedConnectorV4Dto> Values { get; set; } = new();

    public List<string> UserEffectivePermissions { get; set; } = new();
}
