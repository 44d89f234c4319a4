/*
 * V5 connector list with the same shape as V4 but holding SharedConnectorV5Dto items; its lists
 * start empty.
 */
using System.Collections.Generic;

namespace Morph.Server.Dto.V1.SharedConnectors
{
    public sealed class SharedConnectorsListV5Dto
    {
        public bool IsWritePasswordRequired { get; set; }

        public List<SharedConnectorV5Dto> Values { get; set; } = new();

        public List<string> UserEffectivePermissions { get; set; } = new();
    }
}
