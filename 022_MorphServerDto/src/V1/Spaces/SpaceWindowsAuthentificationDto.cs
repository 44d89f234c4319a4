/*
 * Windows variant fixed to WindowsAuthentication; it carries domain user and group entries in a
 * list that starts empty rather than null.
 */
using System.Collections.Generic;

namespace Morph.Server.Dto.V1.Spaces
{
    public class SpaceWindowsAuthentificationDto : SpaceAuthentificationBaseDto
    {
        public List<SpaceDomainMemberItemDto> DomainMembers { get; set; } = new List<SpaceDomainMemberItemDto>();

        public SpaceWindowsAuthentificationDto()
            : base(SpaceAccessRestrictionDto.WindowsAuthentication)
        {
        }
    }
}
