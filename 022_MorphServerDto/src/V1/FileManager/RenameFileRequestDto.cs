/*
 * Request to rename a file within a folder; the folder path may be empty, while the current and
 * new names must not be null or blank.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.FileManager
{
    public sealed class RenameFileRequestDto
    {
        [Required(AllowEmptyStrings = true)]
        public string FolderPath { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public string NewName { get; set; }
    }
}
