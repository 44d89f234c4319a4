/*
 * Password variant fixed to BasicPassword; it carries only a flag for whether a password is set.
 */
namespace Morph.Server.Dto.V1.Spaces
{
    public class SpacePasswordAuthentificationDto : SpaceAuthentificationBaseDto
    {
        public bool IsPasswordSet { get; set; }

        public SpacePasswordAuthentificationDto()
            : base(SpaceAccessRestrictionDto.BasicPassword)
        {
        } 
    }
}
