/*
 * Request to rename a file in a folder; attributes require both names and limit the new one to 230
 * characters, and Validate rejects forbidden characters in it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class FileRenameRequestDto : FileOpRequestBaseDto, IValidatableObject
    {
        public string FolderPath { get; set; }

        [Required]
        public string Name { get; set; }

        [Required(ErrorMessage = "New file name required.")]
        [MaxLength(230, ErrorMessage = "New file name is too long.")]
        public string NewName { get; set; }

        /// <summary>
        /// Only NewName is checked, and the error is keyed "newName"; for example, "x/y" gives "New
        /// file name has invalid characters /".
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (!IsValidName(NewName, out var wrongChars))
            {
                yield return new ValidationResult($"New file name has invalid characters {wrongChars}",
                    new[] { "newName" });
            }
        }
    }
}
