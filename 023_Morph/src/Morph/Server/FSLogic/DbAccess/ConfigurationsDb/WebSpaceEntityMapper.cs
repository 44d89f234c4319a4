/*
 * Builds a WebSpaceEntity from a WebSpaceRow. Ids and alias are copied directly and the
 * description is turned into an option. The token and secret are passed through the key's
 * EncryptStringAndJoinWithInitVector before they enter the entity.
 */
using FunctionalExtensions;
using Newtonsoft.Json.Serialization;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.WebHook.Shared.ApiModels;

namespace Morph.Server.FSLogic.DbAccess.ConfigurationsDb
{
    public class WebSpaceEntityMapper
    {
        public static WebSpaceEntity mapEntity(byte[] key, WebSpaceRow webSpace)
        {
            return new WebSpaceEntity
            {
                id = webSpace.Id,
                webSpaceId = webSpace.WebSpaceId,
                webSpaceAlias = webSpace.WebSpaceAlias,
                description = webSpace.Description.ToOption(),
                webSpaceToken = key.EncryptStringAndJoinWithInitVector(webSpace.WebSpaceToken),
                webSpaceSecret = key.EncryptStringAndJoinWithInitVector(webSpace.WebSpaceSecret),
            };
        }
    }
}
