/*
 * Turns a web space DTO received from the gateway into the GatewayWebSpace model.
 * ToGatewayWebSpace checks the DTO for null and replaces a missing name, slug or public URL with
 * an empty string. It hands the authentication providers and the domain restrictions to their own
 * mappers, and gets the appearance part from ToAppearanceModelItem, which reads the same DTO.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.WebHook.ApiModels.WebTask;

namespace Morph.Server.FSLogic.WebHooks
{
    internal static class GatewayWebSpaceDtoMapper
    {
        internal static GatewayWebSpaceAppearance ToAppearanceModelItem(WebSpaceDto dto)
        {
            string welcomeTitle = dto.WelcomeTitle == null ? String.Empty : dto.WelcomeTitle;

            MessageText description = dto.Description == null
                ? MessageText.NewPlainText(String.Empty)
                : TextDtoMapper.ToModel(dto.Description);

            // Logo and background color treat empty strings differently: an empty Logo gives None,
            // while an empty but non-null BackgroundColor gives Some("").
            FSharpOption<WebSpaceImageRef> logoRef = !String.IsNullOrEmpty(dto.Logo)
                ? FSharpOption<WebSpaceImageRef>.Some(new WebSpaceImageRef(dto.Logo))
                : FSharpOption<WebSpaceImageRef>.None;

            FSharpOption<string> backgroundColor = dto.BackgroundColor == null
                ? FSharpOption<string>.None
                : FSharpOption<string>.Some(dto.BackgroundColor);

            return new GatewayWebSpaceAppearance(
                welcomeTitle,
                description,
                logoRef,
                backgroundColor
            );
        }

        internal static GatewayWebSpace ToGatewayWebSpace(GatewayWebSpaceFqn gatewayWebSpaceFqn, WebSpaceDto webSpaceDto)
        {
            // Fails with the parameter name before any field of the DTO is read.
            if (webSpaceDto is null)
            {
                throw new ArgumentNullException(nameof(webSpaceDto));
            }

            // The restriction record receives its arguments in the order black list, mode, white
            // list, and WebSpaceDomainRestrictionDtoMapper.ToModel reads the lists back by name.
            // Swapping the two lists here would swap allowed and blocked domains in the model.
            return new GatewayWebSpace(
                gatewayWebSpaceFqn,
                webSpaceDto.Name == null ? String.Empty : webSpaceDto.Name,
                webSpaceDto.Slug == null ? String.Empty : webSpaceDto.Slug,
                webSpaceDto.PublicUrl == null ? String.Empty : webSpaceDto.PublicUrl,
                WebSpaceIdentityProviderDtoMapper.ToModel(webSpaceDto.AuthenticationProviders),
                ToAppearanceModelItem(webSpaceDto),
                WebSpaceDomainRestrictionDtoMapper.ToModel(
                    new DomainRestrictionRecord<DomainRestrictionDto[], DomanRestrictionModeEnum, DomainRestrictionDto[]>(
                        webSpaceDto.BlackListDomains, webSpaceDto.DomanRestrictionMode, webSpaceDto.WhiteListDomains)
                ),
                new WebSpaceAuthentication(webSpaceDto.EnableGuestUsers)
            );
        }
    }
}
