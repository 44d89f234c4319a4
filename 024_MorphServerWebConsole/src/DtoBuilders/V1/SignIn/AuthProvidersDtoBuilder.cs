/*
 * Turns the array of discovered sign-in providers into the providers DTO, with one item per
 * provider in array order. An empty array gives an empty Values array.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1.SignIn
{
    using System;
    using System.Linq;
    using Morph.Server.Dto.V1.AuthProviders;
    using Morph.Server.FSLogic.Models.UserSignIn;

    public static class AuthProvidersDtoBuilder
    {
        public static AuthProvidersDto ToDto(DiscoveredAuthProvider[] discoveredAuthProviders)
        {
            if (discoveredAuthProviders == null) throw new ArgumentNullException(nameof(discoveredAuthProviders));

            return new AuthProvidersDto()
            {
                Values = discoveredAuthProviders.Select(ToDtoItem).ToArray()
            };
        }

        /// <summary>
        /// The provider's public name becomes the display name, and its type goes through the
        /// shared IdPTypeDtoBuilder mapping.
        /// </summary>
        private static AuthProviderDto ToDtoItem(DiscoveredAuthProvider provider)
        {
            return new AuthProviderDto()
            {
                IdPType = IdentityManagement.IdPTypeDtoBuilder.ToIdPTypeDto(provider.IdPType),
                IdPId = provider.idPId.AsString(),
                CanKeepLongSession = provider.CanKeepLongSession,
                DisplayName = provider.PublicName
            };
        }
    }
}
