/*
 * Request to rename a folder; both names are required, NewName is limited to 230 characters, and
 * Validate checks both names for forbidden characters.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class FolderRenameRequestDto : FileOpRequestBaseDto, IValidatableObject
    {
        public string FolderPath { get; set; }

        [Required]
        public string Name { get; set; }

        [Required(ErrorMessage = "New folder name required.")]
        [MaxLength(230, ErrorMessage = "New folder name is too long.")]
        public string NewName { get; set; }

        public bool? FailIfExists { get; set; }

        /// <summary>
        /// The two checks run independently, so bad characters in both names yield two results: one
        /// keyed "name" without the characters and one keyed "newName" that lists them.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (!IsValidName(Name, out var fileName))
            {
                yield return new ValidationResult("Name has invalid characters",
                new[] { "name" });
            }

            if (!IsValidName(NewName, out var wrongChars))
            {
                yield return new ValidationResult($"New folder name has invalid characters {wrongChars}",
                    new[] { "newName" });
            }
        }
    }
}
