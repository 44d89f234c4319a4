/*
 * Builds a user's status view of a space, with each permission rendered through ToString and a
 * missing description turned into an empty string.
 */
using Morph.FSContracts;
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.FSLogic.Authorization.DiscoveryEvaluator;
using Morph.Server.FSLogic.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class SpaceStatusDtoBuilder
    {
        public static SpaceStatusDto BuildDto(IServerSpace space, IEnumerable<SpacePermission> userPermissions)
        {
            if (space is null) throw new ArgumentNullException("space");

            // IsPublic is always true here, whatever the space settings; a null userPermissions
            // sequence makes Select throw ArgumentNullException.
            var dto = new SpaceStatusDto
            {
                SpaceName = space.Name,
                IsPublic = true,
                UserPermissions = userPermissions.Select(x => x.ToString()).ToArray(),
                PublicFolder = space.SpaceSettings.PublicFolder,
                SpaceDescription = space.Description.DefaultValue(string.Empty)
            };

            return dto;
        }
    }

}
