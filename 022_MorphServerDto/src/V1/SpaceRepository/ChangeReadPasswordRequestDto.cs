/*
 * Request body carrying the current and the new read password of a repository.
 */
namespace Morph.Server.Dto.V1.SpaceRepository
{
    public sealed class ChangeReadPasswordRequestDto
    {
        public string OldReadPassword { get; set; }
        public string NewReadPassword { get; set; }
    }
}
