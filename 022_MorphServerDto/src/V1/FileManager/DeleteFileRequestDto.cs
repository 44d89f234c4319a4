/*
 * Request to delete a file, whose path must not be null or blank.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.FileManager
{
    public sealed class DeleteFileRequestDto
    {
        [Required]
        public string FilePath { get; set; }
    }
}
