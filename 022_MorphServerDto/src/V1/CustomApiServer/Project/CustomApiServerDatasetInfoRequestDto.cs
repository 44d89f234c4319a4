/*
 * Requests info about a dataset by its relative data file path, optionally scoped to an endpoint
 * id; Validate adds a rooted-path check to the attribute length limits.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace Morph.Server.Dto.V1.CustomApiServer.Project;

public class CustomApiServerDatasetInfoRequestDto : IValidatableObject
{	
	[Required]
	[MinLength(1)]
	[MaxLength(1000)]
	public string DataFileRelativePath { get; set; }

	[MinLength(1)]
	[MaxLength(1000)]
	public string EndpointId { get; set; }

	public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
	{
		// Rooted paths such as "/data.csv" fail here; a null or empty path is left to [Required].
		if(!string.IsNullOrEmpty(this.DataFileRelativePath) && Path.IsPathRooted(this.DataFileRelativePath))
		{
			yield return new ValidationResult("The dataset path is expected to be relative.",
											new [] { nameof(this.DataFileRelativePath) });
		}
	}
}
