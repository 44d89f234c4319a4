/*
 * Returns the public URL previewed for the requested slug.
 */
namespace Morph.Server.Dto.V1.WebAutomation.WebSpaceRoutines;

public sealed class PreviewPublicUrlResponseDto
{
    public string PublicUrl { get; set; } = null!;
}
