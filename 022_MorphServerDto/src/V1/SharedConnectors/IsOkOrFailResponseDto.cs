/*
 * Response carrying a single success flag that defaults to false.
 */
namespace Morph.Server.Dto.V1.SharedConnectors
{
    public sealed class IsOkOrFailResponseDto
    {
        public bool IsOk { get; set; }
    }
}
