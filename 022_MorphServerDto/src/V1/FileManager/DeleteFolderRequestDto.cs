/*
 * Request to delete a folder, whose path must not be null or blank.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.FileManager
{
    public sealed class DeleteFolderRequestDto
    {
        [Required]
        public string FolderPath { get; set; }
    }
}
