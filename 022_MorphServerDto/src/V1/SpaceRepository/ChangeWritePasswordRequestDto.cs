/*
 * Request body carrying the current and the new write password of a repository.
 */
namespace Morph.Server.Dto.V1.SpaceRepository
{
    public sealed class ChangeWritePasswordRequestDto
    {
        public string OldWritePassword { get; set; }
        public string NewWritePassword { get; set; }
    }
}
