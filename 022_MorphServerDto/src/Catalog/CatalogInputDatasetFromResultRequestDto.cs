using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.Catalog;

/// <summary>
/// Request to create a new Data Catalog input dataset from a query result.
/// </summary>
public sealed class CatalogInputDatasetFromResultRequestDto
{
	/// <summary>
	/// Empty strings are rejected as well as null.
	/// </summary>
	[Required(AllowEmptyStrings = false)]
	[JsonProperty("resultId")]
	public string ResultId { get; set; }
	
	[JsonProperty("filterBase64")]
	public string FilterBase64 { get; set; }
}
