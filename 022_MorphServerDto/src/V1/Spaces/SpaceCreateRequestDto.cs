/*
 * Request body for creating a space: its name, the repository source type, the repository write
 * and read passwords, and the run-as account token; SpaceName defaults to empty.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class SpaceCreateRequestDto
    {
        public string SpaceName { get; set; } = string.Empty;
        public SpaceCreationRepositorySourceTypeDto RepositorySourceType { get; set; }
        public string RepositoryWritePassword { get; set; }
        public string RepositoryReadPassword { get; set; }
        public string RunAsAccountStringToken { get; set; }
    }
}
