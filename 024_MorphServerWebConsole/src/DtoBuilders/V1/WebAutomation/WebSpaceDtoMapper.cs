/*
 * Builds the full API view of a gateway web space by copying the scalar fields directly and
 * handing each nested section to its own mapper. A null identity-provider array or domain
 * restriction therefore surfaces as that mapper's ArgumentNullException.
 */
using Morph.Server.Dto.V1.WebAutomation.WebSpaces;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation
{
	using Gateway = Morph.Server.FSLogic.Models.WebTasks;

	public static class WebSpaceDtoMapper
	{
		public static WebSpaceDto ToDto(Gateway.GatewayWebSpace gatewayWebSpace)
		{
			return new WebSpaceDto
			{
				Slug = gatewayWebSpace.slug,
				PublicUrl = gatewayWebSpace.publicUrl,
				Name = gatewayWebSpace.name,
				IdentityProviders = WebSpaceIdentityProvidersDtoMapper.ToDto(gatewayWebSpace.identityProviders),
				Appearance = WebSpaceAppearanceDtoMapper.ToAppearanceDto(gatewayWebSpace.appearance),
				DomainRestrictions =
					WebSpaceDomainRestrictionsDtoMapper.ToWebSpaceDomainRestrictionsDto(
						gatewayWebSpace.domainRestriction),
				Authentication = WebSpaceAuthenticationDtoMapper.ToDto(gatewayWebSpace.authentication)
			};
		}
	}
}
