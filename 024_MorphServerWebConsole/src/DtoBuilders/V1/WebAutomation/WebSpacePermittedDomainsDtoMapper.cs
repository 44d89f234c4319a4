using System;
using System.Linq;
using Morph.Server.Dto.V1.WebAutomation.WebSpacePermittedDomains;
using Morph.Server.Dto.V1.WebAutomation.WebSpaces;
using WebSpaceDomainRestrictionMode = Morph.Server.FSLogic.Models.WebTasks.WebSpaceDomainRestrictionMode;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation
{
    public static class WebSpacePermittedDomainsDtoMapper
    {
        /// <summary>
        /// Lists every allow-list record as an item DTO, even when the space is in block-list or
        /// permit-any mode.
        /// </summary>
        public static WebSpaceDomainsAllowListDto ToAllowListDto(Morph.Server.FSLogic.Models.WebTasks.GatewayWebSpace gatewayWebSpace)
        {
            if (gatewayWebSpace == null)
            {
                throw new ArgumentNullException(nameof(gatewayWebSpace));
            }

			return new WebSpaceDomainsAllowListDto
            {
                Values = gatewayWebSpace.domainRestriction.AllowList.Items.Select(ToWebSpaceDomainsAllowListItemDto).ToArray()
            };
        }

        /// <summary>
        /// Same as ToAllowListDto but for the block list; the mode is not consulted.
        /// </summary>
        public static WebSpaceDomainsBlockListDto ToBlockListDto(Morph.Server.FSLogic.Models.WebTasks.GatewayWebSpace gatewayWebSpace)
        {
            if (gatewayWebSpace == null)
            {
                throw new ArgumentNullException(nameof(gatewayWebSpace));
            }

			return new WebSpaceDomainsBlockListDto
            {
                Values = gatewayWebSpace.domainRestriction.BlockList.Items.Select(ToWebSpaceDomainsBlockListItemDto).ToArray()
            };
        }

		/// <summary>
		/// Example: a space in Blocklist mode with two block-list records returns RestrictionMode
		/// Blocklist and two Values taken from the block list, and the allow list is not read. In
		/// PermitAny mode Values is left unset.
		/// </summary>
		public static WebSpaceDomainsListDto ToDomainListDto(Morph.Server.FSLogic.Models.WebTasks.GatewayWebSpace gatewayWebSpace)
        {
            if (gatewayWebSpace == null)
            {
                throw new ArgumentNullException(nameof(gatewayWebSpace));
            }

			// Converting the mode first means an unsupported mode throws from
			// WebSpaceDomainRestrictionsDtoMapper.Map before any of the branches below is reached.
			WebSpaceDomainRestrictionModeDto webSpaceDomainRestrictionMode = WebSpaceDomainRestrictionsDtoMapper.Map(gatewayWebSpace.domainRestriction.Mode);

			WebSpaceDomainRestrictionMode mode = gatewayWebSpace.domainRestriction.Mode;

			if (mode.IsPermitAny)
			{
				return new WebSpaceDomainsListDto
				{
					RestrictionMode = webSpaceDomainRestrictionMode
				};
			}
			if (mode.IsAllowlist)
			{
				return new WebSpaceDomainsListDto
				{
					Values = gatewayWebSpace.domainRestriction.AllowList.Items.Select(MapDomain).ToArray(),
					RestrictionMode = webSpaceDomainRestrictionMode
				};
			}
			if (mode.IsBlocklist)
			{
				return new WebSpaceDomainsListDto
				{
					Values = gatewayWebSpace.domainRestriction.BlockList.Items.Select(MapDomain).ToArray(),
					RestrictionMode = webSpaceDomainRestrictionMode
				};
			}
			throw new NotSupportedException();
		}

		public static WebSpaceDomainDto MapDomain(
		Morph.Server.FSLogic.Models.WebTasks.WebSpaceDomainRecord arg)
		{
			if (arg == null)
			{
				throw new ArgumentNullException(nameof(arg));
			}
			return new WebSpaceDomainDto
			{
				Domain = arg.DomainName,
			};
		}

		/// <summary>
		/// Block-list counterpart of MapDomain, producing the item type that ToBlockListDto needs.
		/// </summary>
		public static WebSpaceDomainsBlockListItemDto ToWebSpaceDomainsBlockListItemDto(
    Morph.Server.FSLogic.Models.WebTasks.WebSpaceDomainRecord arg)
        {
            if (arg == null)
            {
                throw new ArgumentNullException(nameof(arg));
            }

            return new WebSpaceDomainsBlockListItemDto
            {
                Domain = arg.DomainName,
            };
        }

        /// <summary>
        /// Allow-list counterpart, used by ToAllowListDto.
        /// </summary>
        public static WebSpaceDomainsAllowListItemDto ToWebSpaceDomainsAllowListItemDto(
            Morph.Server.FSLogic.Models.WebTasks.WebSpaceDomainRecord arg)
        {
            if (arg == null)
            {
                throw new ArgumentNullException(nameof(arg));
            }

            return new WebSpaceDomainsAllowListItemDto
            {
                Domain = arg.DomainName,
            };
        }

        /// <summary>
        /// The domain is trimmed, so a request for " example.com " adds example.com; the space name
        /// is passed on unchanged.
        /// </summary>
        public static Morph.Server.FSLogic.Models.WebTasks.AddWebSpaceAllowListDomain ToAddWebSpaceAllowListDomainCommand(string spaceName,
            WebSpaceDomainAllowListAddRequestDto requestDto)
        {
            if (spaceName == null)
            {
                throw new ArgumentNullException(nameof(spaceName));
            }

            if (requestDto == null)
            {
                throw new ArgumentNullException(nameof(requestDto));
            }


            return new FSLogic.Models.WebTasks.AddWebSpaceAllowListDomain(spaceName, requestDto.Domain.Trim());
        }
        /// <summary>
        /// Block-list twin of ToAddWebSpaceAllowListDomainCommand, with the same null checks and
        /// trimming.
        /// </summary>
        public static Morph.Server.FSLogic.Models.WebTasks.AddWebSpaceBlockListDomain ToAddWebSpaceBlockListDomainCommand(string spaceName,
            WebSpaceDomainBlockListAddRequestDto requestDto)
        {
            if (spaceName == null)
            {
                throw new ArgumentNullException(nameof(spaceName));
            }

            if (requestDto == null)
            {
                throw new ArgumentNullException(nameof(requestDto));
            }

            return new FSLogic.Models.WebTasks.AddWebSpaceBlockListDomain(spaceName, requestDto.Domain.Trim());
        }

        /// <summary>
        /// Each domain in the request is trimmed on its own and collected into a new array, so the
        /// command receives the same count and order as the request.
        /// </summary>
        public static Morph.Server.FSLogic.Models.WebTasks.BatchDeleteWebSpaceAllowListDomains ToBatchDeleteWebSpaceAllowListDomainsCommand(string spaceName,
            WebSpaceDomainsBatchDeleteRequestDto requestDto)
        {
            if (spaceName == null)
            {
                throw new ArgumentNullException(nameof(spaceName));
            }

            if (requestDto == null)
            {
                throw new ArgumentNullException(nameof(requestDto));
            }

            return new FSLogic.Models.WebTasks.BatchDeleteWebSpaceAllowListDomains(spaceName, requestDto.Domains.Select(x => x.Trim()).ToArray());
        }

        /// <summary>
        /// Applies the same per-domain trimming as the allow-list batch delete and produces the
        /// block-list command.
        /// </summary>
        public static Morph.Server.FSLogic.Models.WebTasks.BatchDeleteWebSpaceBlockListDomains ToBatchDeleteWebSpaceBlockListDomainsCommand(string spaceName,
            WebSpaceDomainsBatchDeleteRequestDto requestDto)
        {
            if (spaceName == null)
            {
                throw new ArgumentNullException(nameof(spaceName));
            }

            if (requestDto == null)
            {
                throw new ArgumentNullException(nameof(requestDto));
            }

            return new FSLogic.Models.WebTasks.BatchDeleteWebSpaceBlockListDomains(spaceName, requestDto.Domains.Select(x => x.Trim()).ToArray());
        }
    }
}
