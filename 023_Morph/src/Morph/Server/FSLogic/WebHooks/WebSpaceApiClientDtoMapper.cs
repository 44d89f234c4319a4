/*
 * Builds the WebSpaceDto sent to the web-hook API when a web space is created or updated. Both
 * methods map the accepted domains once into a tuple of restriction mode, white list and black
 * list. Both convert the identity providers with WebSpaceIdentityProviderDtoMapper, set State to
 * Enabled and copy the guest-user setting.
 */
namespace Morph.Server.FSLogic.WebHooks
{
    using Morph.Server.FSLogic.Models.WebTasks;
    using Morph.WebHook.ApiModels.WebTask;

    internal static class WebSpaceApiClientDtoMapper
    {
        /// <summary>
        /// A create request carries no Id, and its description and welcome title sit directly on
        /// the request. The plain description is wrapped as Markdown text.
        /// </summary>
        internal static WebSpaceDto ToCreateDto(CreateGatewayWebSpace request)
        {
            // Calling the mapper once ensures that the mode and both domain lists come from the
            // same tuple.
            var domainRestrictionDtoTuple = WebSpaceDomainRestrictionDtoMapper.ToDto(request.acceptedDomains);

            return new WebSpaceDto
            {
                Name = request.name,
                Slug = request.slug,
                State = WebSpaceState.Enabled,
                AuthenticationProviders = WebSpaceIdentityProviderDtoMapper.ToDto(request.authenticationProviders),
                Description = TextDto.ForMarkdown(request.description),
                WelcomeTitle = request.welcomeTitle,
                DomanRestrictionMode = domainRestrictionDtoTuple.mode,
                WhiteListDomains = domainRestrictionDtoTuple.whiteListDomains,
                BlackListDomains = domainRestrictionDtoTuple.blackListDomains,
                EnableGuestUsers = request.integrityAndSettings.enableGuestUsers
            };
        }

        /// <summary>
        /// An update copies the external space id so that the DTO names the existing space. It
        /// reads description, welcome title and background colour from displaySettings, and a
        /// missing background colour leaves BackgroundColor null through the null-conditional.
        /// </summary>
        internal static WebSpaceDto ToUpdateDto(UpdateGatewayWebSpace request)
        {
            var domainRestrictionDtoTuple = WebSpaceDomainRestrictionDtoMapper.ToDto(request.acceptedDomains);

            return new WebSpaceDto
            {
                Id = request.spaceId.externalWebSpaceId,
                Name = request.name,
                Slug = request.slug,
                State = WebSpaceState.Enabled,
                AuthenticationProviders = WebSpaceIdentityProviderDtoMapper.ToDto(request.authenticationProviders),
                Description = TextDtoMapper.ToDto(request.displaySettings.description),
                WelcomeTitle = request.displaySettings.welcomeTitle,
                BackgroundColor = request.displaySettings.backgroundColor?.Value,
                DomanRestrictionMode = domainRestrictionDtoTuple.mode,
                WhiteListDomains = domainRestrictionDtoTuple.whiteListDomains,
                BlackListDomains = domainRestrictionDtoTuple.blackListDomains,
                EnableGuestUsers = request.integrityAndSettings.enableGuestUsers
            };
        }
    }
}
