/*
 * Request with old and new write password hashes, both nullable.
 */
namespace Morph.Server.Dto.V1.SharedConnectors
{
    public sealed class SharedConnectorChangeWritePasswordRequestDto
    {
        public string? OldPasswordHash { get; set; }

        public string? NewPasswordHash { get; set; }
    }
}
