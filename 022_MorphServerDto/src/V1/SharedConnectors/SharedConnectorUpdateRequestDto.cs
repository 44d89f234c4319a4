/*
 * Update request: connector data, user name, last-updated time, and an optional password hash,
 * shared save token and capsule save token. LastUpdated defaults to DateTime.MinValue when it is
 * not set.
 */
using System;

namespace Morph.Server.Dto.V1.SharedConnectors
{
    public sealed class SharedConnectorUpdateRequestDto
    {
        public SharedConnectorDataDto ConnectorData { get; set; } = new SharedConnectorDataDto();

        public string UserName { get; set; } = "";

        public DateTime LastUpdated { get; set; }

        public string? WritePasswordHash { get; set; }

        public string? SharedSaveToken { get; set; }

        public string? CapsuleSaveToken { get; set; }
    }
}
