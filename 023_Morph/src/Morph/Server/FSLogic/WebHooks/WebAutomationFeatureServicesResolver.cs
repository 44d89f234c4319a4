using System;
using AuthorizationStateMachines;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks.Interfaces;

namespace Morph.Server.FSLogic.WebHooks
{
    /// Последовательно от администрирования gateway до выбора облачных сервисов
    [Serializable]
    public class WebAutomationFeatureServicesResolver : IWebAutomationFeatureResolver
    {
        internal ISpacesService spacesService;
        internal ISpaceGatewayCloudService spaceGatewayCloudService;
        internal IConfigurationsDbContext dbContext;

        /// <summary>
        /// Each step needs the previous result, so the lookup stops with None at the first one that
        /// finds nothing: web space, then server space, then cloud services.
        /// </summary>
        public FSharpOption<IWebAutomationFeature> TryResolveByFqn(GatewayWebSpaceFqn gatewayWebSpaceFqn)
        {
            FSharpOption<WebSpaceEntity> gwfSpaceEntity = dbContext.ExecuteRead<FSharpOption<WebSpaceEntity>>(
                new WebSpaceLookup.WebSpaceByFqnQuery(gatewayWebSpaceFqn).Invoke);

            // A null option is F# None.
            if (gwfSpaceEntity != null)
            {
                FSharpOption<IServerSpace> serverSpace = spacesService.TryGetSpace(gwfSpaceEntity.Value.SpaceId);
                if (serverSpace != null)
                {
                    // The cloud services result passes through unchanged, so a None from it is
                    // returned as is.
                    return spaceGatewayCloudService.TryGetCloudServices(serverSpace.Value);
                }
                return null;
            }
            return null;
        }
    }
}
