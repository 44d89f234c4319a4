/*
 * V5 shared connector: the same as V4 except that Id is a nullable Guid; LastUpdated again
 * defaults to the creation time in UTC.
 */
using System;

namespace Morph.Server.Dto.V1.SharedConnectors
{
    public sealed class SharedConnectorV5Dto
    {
        public Guid? Id { get; set; }

        public SharedConnectorDataDto ConnectorData { get; set; } = new SharedConnectorDataDto();

        public string UserName { get; set; } = "";

        public DateTime LastUpdated { get; set; } = DateTime.UtcNow;
    }
}
