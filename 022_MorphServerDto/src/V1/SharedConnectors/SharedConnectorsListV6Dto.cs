/*
 * V6 connector list with the same shape as V5 but holding SharedConnectorV6Dto items; its lists
 * start empty.
 */
using System.Collections.Generic;

namespace Morph.Server.Dto.V1.SharedConnectors
{
    public sealed class SharedConnectorsListV6Dto
    {
        public bool IsWritePasswordRequired { get; set; }

        public List<SharedConnectorV6Dto> Values { get; set; } = new();

        public List<string> UserEffectivePermissions { get; set; } = new();
    }
}
