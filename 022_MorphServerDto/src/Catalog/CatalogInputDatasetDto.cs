using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Morph.Server.Dto.Catalog;

public class CatalogInputDatasetTicketDto
{
    /// <summary>
    /// A ticket is identifier that can be used to retrieve an input dataset zip archive to upload after configured the needed source 
    /// </summary>
    [JsonProperty("ticket")]
    public string Ticket { get; set; }

    /// <summary>
    /// Size of the input dataset zip archive to upload
    /// </summary>
    [JsonProperty("estimatedSize")]
    public long? EstimatedSize { get; set; }
}

/// <summary>
/// Carries the space-relative file path from which the server builds the input dataset.
/// </summary>
public sealed class CatalogInputDatasetFromSpaceFileRequestDto
{
    /// <summary>
    /// Required rejects a null or empty path before any lookup in the space.
    /// </summary>
    [Required]
    [JsonProperty("path")]
    public string Path { get; set; }
}
