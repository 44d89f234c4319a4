/*
 * Names a Repository file; validation rejects a missing value or one shorter than four characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class GetRepositoryMetaRequestDto
    {
        [Required, MinLength(4)]
        public string RepositoryFile { get; set; }
    }
}
