/*
 * Request carrying a write password hash to validate; it may be null.
 */
namespace Morph.Server.Dto.V1.SharedConnectors
{
    public sealed class ValidateWritePasswordRequestDto
    {
        public string? PasswordHash { get; set; }
    }
}
