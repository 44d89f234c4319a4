/*
 * Request to create a named folder; the parent path may be empty but not null.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.FileManager
{
    public sealed class CreateFolderRequestDto
    {
        [Required(AllowEmptyStrings = true)]
        public string ParentFolderPath { get; set; }

        [Required]
        public string NewFolderName { get; set; }
    }
}
