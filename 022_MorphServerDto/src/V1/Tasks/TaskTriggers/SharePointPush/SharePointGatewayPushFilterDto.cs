/*
 * Filter for SharePoint push triggers: a subfolder flag and an optional, switchable list of file
 * extensions. Validate checks that list in three steps, all reporting under
 * "FileExtensions.value"; a null or empty list can fail only the first step, while a list like
 * ["", ""] fails both the empty-value and duplicate steps.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.SharePointPush;

public sealed class SharePointGatewayPushFilterDto : GatewayPushFilterBaseDto, IValidatableObject
{
    [JsonProperty("includeSubfolders")]
    public bool IncludeSubfolders { get; set; }

    [JsonProperty("fileExtensions")]
    public FilterFieldDataDto<string[]> FileExtensions { get; set; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // An extension list that is switched on must not be null or empty.
        if (FileExtensions?.IsChecked == true && (FileExtensions.Value?.Length ?? 0) == 0)
        {
            yield return new ValidationResult("This field is required.", [$"{nameof(FileExtensions)}.value"]);
        }

        // A null entry counts as empty too, so ["csv", null] fails here.
        if (FileExtensions?.Value?.Count(string.IsNullOrEmpty) > 0)
        {
            yield return new ValidationResult("File extensions cannot contain empty values.", [$"{nameof(FileExtensions)}.value"]);
        }

        // Duplicates ignore case, so ["CSV", "csv"] fails.
        if (FileExtensions?.Value?.GroupBy(ext => ext, StringComparer.OrdinalIgnoreCase).Any(g => g.Count() > 1) == true)
        {
            yield return new ValidationResult("File extensions cannot contain duplicates.", [$"{nameof(FileExtensions)}.value"]);
        }
    }
}
