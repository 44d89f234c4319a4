/*
 * Holds the optional file name, extension and size criteria of a file-events listener and
 * validates them together. Each criterion is a FilterFieldDataDto whose IsChecked flag switches it
 * on. Validate yields one result per broken rule, keyed to that field's "value" member so each
 * message can be placed on its input.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public sealed class FileEventsListenerFilterDto : ListenerFilterBaseDto, IValidatableObject
{
    [JsonProperty("fileNameContains")]
    public FilterFieldDataDto<string>? FileNameContains { get; set; }

    [JsonProperty("fileExtensions")]
    public FilterFieldDataDto<string[]>? FileExtensions { get; set; }

    [JsonProperty("fileSizeGreaterThanKb")]
    public FilterFieldDataDto<ulong?>? FileSizeGreaterThanKb { get; set; }

    [JsonProperty("fileSizeLessThanKb")]
    public FilterFieldDataDto<ulong?>? FileSizeLessThanKb { get; set; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // A checked name filter needs a non-empty string; whitespace alone passes, since only null
        // and empty are tested.
        if (FileNameContains?.IsChecked == true && string.IsNullOrEmpty(FileNameContains?.Value))
            yield return new ValidationResult("This field is required.", [nameof(FileNameContains) + ".value"]);

        // A checked extension filter needs a non-empty array; a null or empty array
        // fails.
        if (FileExtensions?.IsChecked == true && (FileExtensions?.Value?.Length ?? 0) == 0)
            yield return new ValidationResult("This field is required.", [nameof(FileExtensions) + ".value"]);

        // Checked size bounds need a value; unchecked bounds may stay null.
        if (FileSizeGreaterThanKb?.IsChecked == true && FileSizeGreaterThanKb?.Value is null)
            yield return new ValidationResult("This field is required.", [nameof(FileSizeGreaterThanKb) + ".value"]);

        if (FileSizeLessThanKb?.IsChecked == true && FileSizeLessThanKb?.Value is null)
            yield return new ValidationResult("This field is required.", [nameof(FileSizeLessThanKb) + ".value"]);

        // Range checks run whether or not the bound is checked, so a value above 9007199254740991
        // fails even on an unchecked field.
        if (FileSizeGreaterThanKb?.Value is < 0 or > 9007199254740991)
            yield return new ValidationResult("The 'File size greater than' field has wrong value.",
            [
                nameof(FileSizeGreaterThanKb) + ".value"
            ]);

        if (FileSizeLessThanKb?.Value is < 0 or > 9007199254740991)
            yield return new ValidationResult("The 'File size less than' field has wrong value.",
                [nameof(FileSizeLessThanKb) + ".value"]);

        // Also independent of IsChecked: any null or empty entry, as in ["csv", ""], fails.
        if (FileExtensions?.Value?.Count(string.IsNullOrEmpty) > 0)
            yield return new ValidationResult("File extensions cannot contain empty values.",
                [nameof(FileExtensions) + ".value"]);

        // Applies only when both bounds are checked, and a null on either side makes the lifted
        // comparison false, so no error results. For example, greater 500 with less 100 fails,
        // while 100 and 500 pass.
        if (FileSizeGreaterThanKb?.IsChecked == true && FileSizeLessThanKb?.IsChecked == true)
            if (FileSizeGreaterThanKb?.Value > FileSizeLessThanKb?.Value)
                yield return new ValidationResult(
                    "The 'File size greater than' field cannot be greater than 'File size less than'.",
                    [nameof(FileSizeGreaterThanKb) + ".value", nameof(FileSizeLessThanKb) + ".value"]);
    }
}
