/*
 * Moves a web space's editable settings between the aggregated gateway view and the update-request
 * DTO. ToUpdateDto fills an update request from the current space by reusing the section mappers.
 * ToContentData goes the other way and combines the request with the current space, because
 * appearance and domain restrictions are rebuilt on top of their existing values rather than from
 * the request alone.
 */
using System;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation
{
	using Gateway = Morph.Server.FSLogic.Models.WebTasks;
	using Dto = Morph.Server.Dto.V1.WebAutomation.WebSpaces;
	using GatewayAgg = Morph.Server.FSLogic.Models.WebHookGateway;

	public static class WebSpaceUpdateDtoMapper
	{
		public static Dto.WebSpaceUpdateRequestDto ToUpdateDto(GatewayAgg.WebSpaceAggregated webSpaceAggregated)
		{
			if (webSpaceAggregated == null)
			{
				throw new ArgumentNullException(nameof(webSpaceAggregated));
			}

			return new Dto.WebSpaceUpdateRequestDto
			{
				Name = webSpaceAggregated.GatewayWebSpace.name,
				Appearance =
					WebSpaceAppearanceDtoMapper.ToUpdateAppearanceDto(webSpaceAggregated.GatewayWebSpace.appearance),
				IdentityProviders =
					WebSpaceIdentityProvidersDtoMapper.ToDto(webSpaceAggregated.GatewayWebSpace.identityProviders),
				DomainRestrictions =
					WebSpaceDomainRestrictionsDtoMapper.ToWebSpaceDomainRestrictionsDto(
						webSpaceAggregated.GatewayWebSpace.domainRestriction),
				Authentication =
					WebSpaceAuthenticationDtoMapper.ToDto(webSpaceAggregated.GatewayWebSpace.authentication)
			};
		}

		public static Gateway.WebSpaceUpdateData ToContentData(GatewayAgg.WebSpaceAggregated originalWebSpaceAggregated,
			Dto.WebSpaceUpdateRequestDto dto)
		{
			if (originalWebSpaceAggregated == null)
			{
				throw new ArgumentNullException(nameof(originalWebSpaceAggregated));
			}

			if (dto == null)
			{
				throw new ArgumentNullException(nameof(dto));
			}

			// Turned into an array here, so the identity-provider sequence, including its deferred
			// null check, is evaluated once before the update data is built.
			var identityProviders = WebSpaceIdentityProvidersDtoMapper.ToModel(dto.IdentityProviders).ToArray();
			return new Gateway.WebSpaceUpdateData(dto.Name, identityProviders,
				WebSpaceAppearanceDtoMapper.ToAppearanceModel(
					originalWebSpaceAggregated.GatewayWebSpace.appearance, dto.Appearance),
				WebSpaceDomainRestrictionsDtoMapper.ToRestrictionsModel(
					originalWebSpaceAggregated.GatewayWebSpace.domainRestriction, dto.DomainRestrictions),
					WebSpaceAuthenticationDtoMapper.ToModel(dto.Authentication));
		}
	}
}
