/*
 * Request to install a repository file; FilePath is required and needs at least three characters,
 * while ReadPassword carries no validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.SpaceRepository
{
    public sealed class InstallRepositoryFileRequestDto
    {
        [Required, MinLength(3)]
        public string FilePath { get; set; }

        public string ReadPassword { get; set; }
    }
}
