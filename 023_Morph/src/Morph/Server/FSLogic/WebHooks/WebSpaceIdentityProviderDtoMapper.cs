/*
 * Maps the authentication providers of a web space between gateway DTO objects and the model's
 * identity provider values. ToDtoItem and ToModelItem each convert one provider. ToModel and ToDto
 * apply them across arrays and treat a null array as empty.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.WebHook.ApiModels.WebTask;

namespace Morph.Server.FSLogic.WebHooks
{
    internal static class WebSpaceIdentityProviderDtoMapper
    {
        internal static AuthenticationModel ToDtoItem(WebSpaceIdentityProvider webSpaceIdentityProvider)
        {
            // Only Microsoft and Google are named; every other tag becomes e-mail authorization.
            switch (webSpaceIdentityProvider.Tag)
            {
                case WebSpaceIdentityProvider.Tags.Microsoft:
                    return new MicrosoftAccountAuthorization();
                case WebSpaceIdentityProvider.Tags.Google:
                    return new GoogleAccountAuthorization();
                default:
                    return new EMailAuthorization();
            }
        }

        internal static FSharpOption<WebSpaceIdentityProvider> ToModelItem(AuthenticationModel dto)
        {
            switch (dto)
            {
                // A null entry and a presumed-user authorization both map to None, so ToModel can
                // drop them; an unknown subclass throws.
                case null:
                    return FSharpOption<WebSpaceIdentityProvider>.None;
                case MicrosoftAccountAuthorization _:
                    return FSharpOption<WebSpaceIdentityProvider>.Some(WebSpaceIdentityProvider.Microsoft);
                case GoogleAccountAuthorization _:
                    return FSharpOption<WebSpaceIdentityProvider>.Some(WebSpaceIdentityProvider.Google);
                case EMailAuthorization _:
                    return FSharpOption<WebSpaceIdentityProvider>.Some(WebSpaceIdentityProvider.EMail);
                case PresumedUserAuthorization _:
                    return FSharpOption<WebSpaceIdentityProvider>.None;
                default:
                    throw new Exception($"Not supported AuthenticationModel {dto}");
            }
        }

        internal static WebSpaceIdentityProvider[] ToModel(AuthenticationModel[] dto)
        {
            if (dto == null)
            {
                return Array.Empty<WebSpaceIdentityProvider>();
            }
            // F# represents None as null, so the Where keeps only the mapped providers. For
            // example, [Google, PresumedUser, null] gives [Google], so a round trip through ToDto
            // does not bring back presumed-user entries.
            return dto
                .Select(ToModelItem)
                .Where(item => item != null)
                .Select(item => item.Value)
                .ToArray();
        }

        internal static AuthenticationModel[] ToDto(WebSpaceIdentityProvider[] webSpaceIdentityProviders)
        {
            if (webSpaceIdentityProviders == null)
            {
                return Array.Empty<AuthenticationModel>();
            }
            // Produces one DTO per provider, in the same order.
            return webSpaceIdentityProviders
                .Select(ToDtoItem)
                .ToArray();
        }
    }
}
