using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Spaces
{
    /// <summary>
    /// Request for a quick file search. MaxLength counts array elements, so at most 20 extensions
    /// may be sent.
    /// </summary>
    public sealed class FilesQuickSearchRequestDto : IValidatableObject
    {
        /// <summary>
        /// Lookup string.
        /// </summary>
        /// <remarks>
        /// It is not used to lookup file extension.
        /// </remarks>
        [MinLength(1, ErrorMessage = "The lookup string must have a minimum length of 1 char.")]
        [Required(ErrorMessage = "The lookup string must have a minimum length of 1 char.")]
        public string LookupString { get; set; }

        /// <summary>
        /// File extensions to include in search.
        /// Each value must start with a dot, i.e. ".txt"
        /// Specify empty string to looks up file with no extension.
        /// </summary>
        [MaxLength(20)]
        public string[] FileExtensions { get; set; }

        /// <summary>
        /// Folder to look files in.
        /// Use forward slashes.
        /// </summary>
        public string FolderPath { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (FileExtensions != null)
            {
                for (int i = 0; i < FileExtensions.Length; i++)
                {
                    string item = FileExtensions[i];
                    // An empty string is allowed because it selects files with no extension, so it
                    // skips the dot check.
                    if (item == string.Empty)
                    {
                        continue;
                    }

                    if (item == null)
                    {
                        yield return new ValidationResult("File extensions element must be not null",
                            new[] { "fileExtensions" });
                        // A null element is reported and then skipped, because StartsWith would
                        // throw on it.
                        continue;
                    }

                    // Example: ".csv" passes and "csv" is reported. Each bad element adds its own
                    // result, so fileExtensions may be named several times.
                    if (!item.StartsWith("."))
                    {
                        // to save from mistakes like "fls"
                        yield return new ValidationResult("File extensions element must start with a dot ('.')",
                            new[] { "fileExtensions" });
                    }
                }
            }
        }
    }
}
