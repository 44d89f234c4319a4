/*
 * V6 update request: optional shared and capsule save tokens, connector data that starts non-null,
 * and a write password hash that defaults to empty.
 */
namespace Morph.Server.Dto.V1.SharedConnectors
{
    public sealed class SharedConnectorUpdateRequestV6Dto
    {
        public string? SharedSaveToken { get; set; }

        public string? CapsuleSaveToken { get; set; }

        public SharedConnectorDataDto ConnectorData { get; set; } = new SharedConnectorDataDto();

        public string WritePasswordHash { get; set; } = "";
    }
}
