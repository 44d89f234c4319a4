/*
 * Refers to an image by its original URL, which may be null.
 */
namespace Morph.Server.Dto.V1.WebAutomation.WebSpaces;

public sealed class ImageDto
{
    public string? OriginalUrl { get; set; }
}
