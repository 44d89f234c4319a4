/*
 * Asks to pre-check a repository file path, which needs at least three characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.SpaceRepository
{
    public sealed class PreValidateRepositoryFileRequestDto
    {
        [Required, MinLength(3)]
        public string FilePath { get; set; }
    }
}
