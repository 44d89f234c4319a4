using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// Source for a snapshot copy used by the issue data save flow. One of:
/// <list type="bullet">
/// <item><description><see cref="ResultId"/> — copy the result file.</description></item>
/// <item><description><see cref="FilePath"/> — copy a storage file.</description></item>
/// </list>
/// An <see cref="Etag"/> may be attached only together with <see cref="FilePath"/>.
/// </summary>
public class IssueDatasetSnapshotDto : IValidatableObject
{	
	/// <summary>
	/// See the class summary for how ResultId, FilePath and Etag combine.
	/// </summary>
	[JsonProperty("resultId")]
	public string ResultId { get; set; }
		
	[JsonProperty("filePath")]
	public string FilePath { get; set; }
		
	[JsonProperty("etag")]
	public string Etag { get; set; }

	[JsonProperty("filterBase64")]
	public string FilterBase64 { get; set; }

	/// <summary>
	/// Board folder; pass empty string for root. Required.
	/// </summary>
	[Required(AllowEmptyStrings = true)]
	[JsonProperty("folder")]
	public string Folder { get; set; }
	
	/// <summary>
	/// Snapshot file name under the board folder. Required.
	/// </summary>
	[Required]
	[JsonProperty("fileName")]
	public string FileName { get; set; }

	/// <summary>
	/// Runs on top of the annotation checks; one call can yield both errors.
	/// </summary>
	public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
	{
		// Whitespace-only values count as unset.
		bool hasResult = !string.IsNullOrWhiteSpace(this.ResultId);
		
		bool hasFile = !string.IsNullOrWhiteSpace(this.FilePath);

		// Fails when both are set and when neither is, e.g. both null, or " " with null.
		if(hasResult == hasFile)
		{
			yield return new ValidationResult("Exactly one of resultId and filePath must be set",
											new[] { nameof(this.ResultId), nameof(this.FilePath) });
		}

		// Any non-null Etag, even an empty one, counts as set, while FilePath must hold text that
		// is not whitespace.
		if(this.Etag is not null && ! hasFile)
		
		{
			yield return new ValidationResult("Etag can be set only together with filePath",
											new[] { nameof(this.Etag) });
		}
	}
}
