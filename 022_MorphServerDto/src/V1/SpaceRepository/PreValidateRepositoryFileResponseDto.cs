/*
 * Result of pre-checking a repository file: the path, whether an existing file is affected, and
 * whether a read password is needed.
 */
namespace Morph.Server.Dto.V1.SpaceRepository
{
    public sealed class PreValidateRepositoryFileResponseDto
    {
        public string FilePath { get; set; }

        public bool FileToBeOverriden { get; set; }

        public bool ReadPasswordRequired { get; set; }
    }
}
