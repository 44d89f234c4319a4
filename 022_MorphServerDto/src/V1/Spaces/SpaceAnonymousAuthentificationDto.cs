/*
 * Anonymous variant: the constructor fixes AccessRestriction to None, and the get-only base
 * property keeps it.
 */
namespace Morph.Server.Dto.V1.Spaces
{
    public class SpaceAnonymousAuthentificationDto : SpaceAuthentificationBaseDto
    {
        public SpaceAnonymousAuthentificationDto()
            : base(SpaceAccessRestrictionDto.None)
        {
        }
    }
}
