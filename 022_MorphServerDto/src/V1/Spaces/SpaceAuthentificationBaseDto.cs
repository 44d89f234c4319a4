/*
 * Base for authentication variants: each subclass passes its restriction kind once, and the
 * get-only AccessRestriction keeps it fixed.
 */
namespace Morph.Server.Dto.V1.Spaces
{
    public abstract class SpaceAuthentificationBaseDto
    {
        public SpaceAuthentificationBaseDto(SpaceAccessRestrictionDto spaceAccessRestriction)
        {
            AccessRestriction = spaceAccessRestriction;
        }

        public SpaceAccessRestrictionDto AccessRestriction { get; }
    }
}
