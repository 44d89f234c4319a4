using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Spaces
{
    /// <summary>
    /// Creates FolderName under FolderPath. The name is limited to 230 characters and must contain
    /// no invalid name characters.
    /// </summary>
    public sealed class FolderCreateRequestDto : FileOpRequestBaseDto, IValidatableObject
    {
        public string FolderPath { get; set; }

        [Required(ErrorMessage = "New folder name required.")]
        [MaxLength(230, ErrorMessage = "New folder name is too long.")]
        /// <summary>
        /// New folder name.
        /// </summary>
        public string FolderName { get; set; }

        /// <summary>
        /// If set to true, request will fail with 409 HTTP error if folder already exists.
        /// </summary>
        public bool? FailIfExists { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // wrongChars lists each offending character once.
            if (!IsValidName(FolderName, out var wrongChars))
            {
                yield return new ValidationResult($"Folder file name has invalid characters {wrongChars}",
                new[] { nameof(FolderName) });
            }
        }
    }
}
