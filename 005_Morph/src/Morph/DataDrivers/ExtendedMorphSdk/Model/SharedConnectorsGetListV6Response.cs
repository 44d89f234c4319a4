/*
 * Same fields as SharedConnectorsGetListResponse, except that each item pairs a connector with its
 * editor policy.
 */
using System.Collections.Generic;

namespace Morph.DataDrivers.ExtendedMorphSdk.Model
{
    public sealed class SharedConnectorsGetListV6Response
    {
        public List<SharedConnectorV6> Items { get; set; } = new List<SharedConnectorV6>();

        public bool IsWritePasswordRequired { get; set; }

        public List<string> UserEffectivePermissions { get; set; } = new List<string>();
    }
}
