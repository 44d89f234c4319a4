/*
 * Describes a linked web space; id, slug, name and public URL are non-null by annotation, while
 * the external id may be missing.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.WebAutomation.Environment;

public sealed class WebSpaceLinkDto
{
    [JsonProperty("webSpaceId")]
    public string WebSpaceId { get; set; } = null!;

    [JsonProperty("externalId")]
    public string? ExternalId { get; set; }

    [JsonProperty("slug")]
    public string Slug { get; set; } = null!;

    [JsonProperty("name")]
    public string Name { get; set; } = null!;

    [JsonProperty("publicUrl")]
    public string PublicUrl { get; set; } = null!;
}
