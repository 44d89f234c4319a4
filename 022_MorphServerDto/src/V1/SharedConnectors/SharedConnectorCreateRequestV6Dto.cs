/*
 * V6 create request: id, connector data and a write password hash, which defaults to empty rather
 * than null.
 */
using System;

namespace Morph.Server.Dto.V1.SharedConnectors
{
    public sealed class SharedConnectorCreateRequestV6Dto
    {
        public Guid Id { get; set; }

        public SharedConnectorDataDto ConnectorData { get; set; } = new SharedConnectorDataDto();

        public string WritePasswordHash { get; set; } = "";
    }
}
