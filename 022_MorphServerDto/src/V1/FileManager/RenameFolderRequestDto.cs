/*
 * Request to rename a folder under a parent; the parent path may be empty, but the old and new
 * names must not be null or blank.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.FileManager
{
    public sealed class RenameFolderRequestDto
    {
        [Required(AllowEmptyStrings = true)]
        public string ParentFolderPath { get; set; }

        [Required]
        public string OldFolderName { get; set; }

        [Required]
        public string NewFolderName { get; set; }
    }
}
