/*
 * Translates web space domain restrictions between the model and the gateway DTOs, in both
 * directions. Each direction maps the restriction mode and converts the allowed and blocked domain
 * lists through DomainListConverter.
 */
using System;
using App.Connectors;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.WebHook.ApiModels.WebTask;

namespace Morph.Server.FSLogic.WebHooks
{
    internal static class WebSpaceDomainRestrictionDtoMapper
    {
        internal static DomainRestrictionDto2<DomainRestrictionDto[], DomanRestrictionModeEnum, DomainRestrictionDto[]> ToDto(WebSpaceDomainRestrictions restriction)
        {
            DomanRestrictionModeEnum mode;
            // Only Allowlist and Blocklist are named here; any other mode tag, such as PermitAny,
            // is sent as Inactive.
            switch (restriction.mode.Tag)
            {
                case WebSpaceDomainRestrictionMode.Tags.Allowlist:
                    mode = DomanRestrictionModeEnum.Whitelist;
                    break;
                case WebSpaceDomainRestrictionMode.Tags.Blocklist:
                    mode = DomanRestrictionModeEnum.Blacklist;
                    break;
                default:
                    mode = DomanRestrictionModeEnum.Inactive;
                    break;
            }
            // The DTO takes the block list first and the allow list last.
            return new DomainRestrictionDto2<DomainRestrictionDto[], DomanRestrictionModeEnum, DomainRestrictionDto[]>(
                DomainListConverter.ToDto(restriction.blackList.Items),
                mode,
                DomainListConverter.ToDto(restriction.whiteList.Items)
            );
        }

        internal static WebSpaceDomainRestrictions ToModel(DomainRestrictionRecord<DomainRestrictionDto[], DomanRestrictionModeEnum, DomainRestrictionDto[]> dto)
        {
            WebSpaceDomainRestrictionMode mode;
            // Unlike ToDto, this rejects an unknown mode with an exception instead of falling
            // back. Inactive maps back to PermitAny, so a PermitAny model survives a round trip.
            switch (dto.mode)
            {
                case DomanRestrictionModeEnum.Inactive:
                    mode = WebSpaceDomainRestrictionMode.PermitAny;
                    break;
                case DomanRestrictionModeEnum.Whitelist:
                    mode = WebSpaceDomainRestrictionMode.Allowlist;
                    break;
                case DomanRestrictionModeEnum.Blacklist:
                    mode = WebSpaceDomainRestrictionMode.Blocklist;
                    break;
                default:
                    throw new Exception($"Not supported DomainRestrictionModeEnum {dto}");
            }
            // The model takes the allow list before the block list, the reverse of the DTO
            // argument order.
            return new WebSpaceDomainRestrictions(
                mode,
                new WebSpaceDomainList(DomainListConverter.ToModel(dto.whiteList)),
                new WebSpaceDomainList(DomainListConverter.ToModel(dto.blackList))
            );
        }
    }
}
