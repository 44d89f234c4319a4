/*
 * Collapses a space access config into one legacy restriction value, chosen by a fixed order of
 * precedence.
 */
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
	public static class LegacySpaceAccessRestrictionSerializer
	{
		public static SpaceAccessRestrictionDto ToDto(ServerSpaceAccessConfig model, bool isActiveDirectoryEnabled)
		{
			// Password wins over anonymous when both are set; with neither flag, Active Directory
			// applies, and otherwise link access.
			if (model.AllowPwdProtectedAccess) return SpaceAccessRestrictionDto.Password;
			if (model.AllowAnonymousAccess) return SpaceAccessRestrictionDto.Anonymous;
			if (isActiveDirectoryEnabled) return SpaceAccessRestrictionDto.ActiveDirectory;

			return SpaceAccessRestrictionDto.EveryoneWithLink;
		}
	}
}
