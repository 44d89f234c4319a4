/*
 * V4 shared connector with a numeric id; LastUpdated defaults to the UTC time the instance is
 * created unless it is overwritten.
 */
using System;

namespace Morph.Server.Dto.V1.SharedConnectors
{
    public sealed class SharedConnectorV4Dto
    {
        public long Id { get; set; }
        public SharedConnectorDataDto ConnectorData { get; set; } = new SharedConnectorDataDto();
        public string UserName { get; set; } = "";
        public DateTime LastUpdated { get; set; } = DateTime.UtcNow;
    }
}
