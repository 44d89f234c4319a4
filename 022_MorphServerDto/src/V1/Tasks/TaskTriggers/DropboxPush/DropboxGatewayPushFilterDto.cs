/*
 * A push-trigger filter with a subfolder flag and an optional, checkable list of file extensions.
 * Validate runs three independent checks, each able to add its own error under the same key. One
 * input can therefore produce several errors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.DropboxPush;

public sealed class DropboxGatewayPushFilterDto : GatewayPushFilterBaseDto, IValidatableObject
{
	[JsonProperty("includeSubfolders")]
	public bool IncludeSubfolders { get; set; }

	[JsonProperty("fileExtensions")]
	public FilterFieldDataDto<string[]>? FileExtensions { get; set; }

	public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
	{
		// A checked filter with a null or empty array fails this check.
		if (FileExtensions?.IsChecked == true && (FileExtensions?.Value?.Length ?? 0) == 0)
		{
			yield return new ValidationResult("This field is required.", ["FileExtensions.value"]);
		}

		// This check runs whether or not the filter is checked. Only null or empty entries fail
		// it, so " " passes.
		if (FileExtensions?.Value?.Count(string.IsNullOrEmpty) > 0)
		{
			yield return new ValidationResult("File extensions cannot contain empty values.", ["FileExtensions.value"]);
		}

		// The comparison ignores case, so [".csv", ".CSV"] counts as a duplicate and produces one
		// error.
		if (FileExtensions?.Value?
			    .GroupBy(ext => ext, StringComparer.OrdinalIgnoreCase)
			    .Any(g => g.Count() > 1) == true)
		{
			yield return new ValidationResult("File extensions cannot contain duplicates.", ["FileExtensions.value"]);
		}
	}
}
