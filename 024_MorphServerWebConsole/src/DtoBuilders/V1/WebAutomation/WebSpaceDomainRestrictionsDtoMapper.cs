/*
 * Converts a web space's domain-restriction settings between the gateway model and the API DTO.
 * Going out, ToWebSpaceDomainRestrictionsDto carries only the mode across, using the public Map.
 * Coming in, ToRestrictionsModel takes the mode from the DTO through the private Map and keeps the
 * allow and block lists from the existing model. An update request can therefore switch modes
 * without touching either list.
 */
using System;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation
{
	using Gateway = Morph.Server.FSLogic.Models.WebTasks;
	using Dto = Morph.Server.Dto.V1.WebAutomation.WebSpaces;

	public static class WebSpaceDomainRestrictionsDtoMapper
	{
		public static Dto.WebSpaceDomainRestrictionsDto ToWebSpaceDomainRestrictionsDto(
			Gateway.WebSpaceDomainRestrictions domainRestrictions)
		{
			if (domainRestrictions == null)
			{
				throw new ArgumentNullException(nameof(domainRestrictions));
			}

			return new Dto.WebSpaceDomainRestrictionsDto
			{
				RestrictionMode = Map(domainRestrictions.Mode)
			};
		}

		/// <summary>
		/// Tests the gateway mode's Is flags in the order Allowlist, PermitAny, Blocklist and
		/// returns the first match; a mode with none of them set throws NotSupportedException.
		/// WebSpacePermittedDomainsDtoMapper uses it as well.
		/// </summary>
		public static Dto.WebSpaceDomainRestrictionModeDto Map(
			Gateway.WebSpaceDomainRestrictionMode domainRestrictionsMode)
		{
			if (domainRestrictionsMode.IsAllowlist)
			{
				return Dto.WebSpaceDomainRestrictionModeDto.Allowlist;
			}
			if (domainRestrictionsMode.IsPermitAny)
			{
				return Dto.WebSpaceDomainRestrictionModeDto.PermitAny;
			}
			if (domainRestrictionsMode.IsBlocklist)
			{
				return Dto.WebSpaceDomainRestrictionModeDto.Blocklist;
			}
			throw new NotSupportedException("Specified WebSpaceDomainRestrictionMode not supported");
		}

		/// <summary>
		/// Inverse of the public Map: each DTO enum value maps to the gateway mode of the same
		/// name, and any other value, such as an integer cast to the enum, throws
		/// NotSupportedException.
		/// </summary>
		private static Gateway.WebSpaceDomainRestrictionMode Map(Dto.WebSpaceDomainRestrictionModeDto modeDto)
		{
			switch (modeDto)
			{
				case Dto.WebSpaceDomainRestrictionModeDto.Allowlist:
					return Gateway.WebSpaceDomainRestrictionMode.Allowlist;
				case Dto.WebSpaceDomainRestrictionModeDto.PermitAny:
					return Gateway.WebSpaceDomainRestrictionMode.PermitAny;
				case Dto.WebSpaceDomainRestrictionModeDto.Blocklist:
					return Gateway.WebSpaceDomainRestrictionMode.Blocklist;
				default:
					throw new NotSupportedException("Specified WebSpaceDomainRestrictionModeDto not supported");
			}
		}


		public static Gateway.WebSpaceDomainRestrictions ToRestrictionsModel(
			Gateway.WebSpaceDomainRestrictions originalDomainRestrictions, Dto.WebSpaceDomainRestrictionsDto dtoDomainRestrictions)
		{
			if (originalDomainRestrictions == null)
			{
				throw new ArgumentNullException(nameof(originalDomainRestrictions));
			}

			if (dtoDomainRestrictions == null)
			{
				throw new ArgumentNullException(nameof(dtoDomainRestrictions));
			}

			return new Gateway.WebSpaceDomainRestrictions(
				Map(dtoDomainRestrictions.RestrictionMode),
				originalDomainRestrictions.AllowList,
				originalDomainRestrictions.BlockList);
		}
	}
}
