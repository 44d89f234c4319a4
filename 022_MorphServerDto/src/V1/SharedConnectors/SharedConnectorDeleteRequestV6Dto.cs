/*
 * V6 delete request: an optional shared save token and a write password hash that defaults to
 * empty.
 */
namespace Morph.Server.Dto.V1.SharedConnectors
{
    public sealed class SharedConnectorDeleteRequestV6Dto
    {
        public string? SharedSaveToken { get; set; }

        public string WritePasswordHash { get; set; } = "";
    }
}
