/*
 * Describes a space's repository file: its path, any errors, and which passwords are set.
 */
namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class RepositoryMetaDto
    {
        public string RepositoryPath { get; set; }
        public string[] Errors { get; set; }
        public bool HasReadPassword { get; set; }
        public bool HasWritePassword { get; set; }
    }
}
