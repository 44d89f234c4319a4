/*
 * Identifies a board section to turn into a Data Catalog input dataset, with an optional etag.
 */
using System;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.Catalog;

public sealed class CatalogInputDatasetFromSectionRequestDto
{
	/// <summary>
	/// Nullable so that [Required] can reject a missing id; a plain Guid would default to
	/// Guid.Empty and always pass.
	/// </summary>
	[Required]
	[JsonProperty("boardId")]
	public Guid? BoardId { get; set; }
	
	[Required]
	[JsonProperty("sectionId")]
	public Guid? SectionId { get; set; }
	
	[JsonProperty("etag")]
	public string Etag { get; set; }
}
