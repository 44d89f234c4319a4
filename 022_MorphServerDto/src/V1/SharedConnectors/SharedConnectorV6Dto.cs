/*
 * V6 shared connector: the V5 fields plus an editor policy, which starts as a new instance;
 * LastUpdated defaults to the creation time in UTC.
 */
using System;

namespace Morph.Server.Dto.V1.SharedConnectors
{
    public sealed class SharedConnectorV6Dto
    {
        public Guid? Id { get; set; }

        public SharedConnectorDataDto ConnectorData { get; set; } = new SharedConnectorDataDto();

        public string UserName { get; set; } = "";

        public DateTime LastUpdated { get; set; } = DateTime.UtcNow;

        public ConnectorEditorPolicyDto EditorPolicy { get; set; } = new();
    }
}
