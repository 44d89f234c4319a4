/*
 * Finds the web automation feature for a server space, starting from a space object, a space name
 * or a GatewayWebSpaceFqn. Every lookup ends at spaceGatewayCloudService. Names go through
 * spacesService first, and the GatewayWebSpaceFqn path reads the stored web space record through
 * dbContext to get its space id. Try methods return None (null) when any step finds nothing. The
 * other methods leave failures to the services they call.
 */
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

        public WebAutomationFeatureServicesResolver(ISpacesService spacesService, ISpaceGatewayCloudService spaceGatewayCloudService, IConfigurationsDbContext dbContext)
        {
            this.spacesService = spacesService;
            this.spaceGatewayCloudService = spaceGatewayCloudService;
            this.dbContext = dbContext;
        }

        // The lookups IWebAutomationFeatureResolver asks besides the one by web space name: by space, through the
        // space's gateway cloud services.
        public FSharpOption<IWebAutomationFeature> TryResolve(GatewayWebSpaceFqn gatewayWebSpaceFqn) => TryResolveByFqn(gatewayWebSpaceFqn);

        public FSharpOption<IWebAutomationFeature> TryResolve(IServerSpace space) => spaceGatewayCloudService.TryGetCloudServices(space);

        public IWebAutomationFeature Resolve(IServerSpace space) => spaceGatewayCloudService.GetCloudServices(space);

        public Tuple<IWebAutomationFeature, IServerSpace> Resolve(string spaceName)
        {
            // Returns the space together with its feature, so callers need no second lookup by
            // name.
            IServerSpace space = spacesService.GetSpace(spaceName);
            return Tuple.Create(spaceGatewayCloudService.GetCloudServices(space), space);
        }

        public FSharpOption<IWebAutomationFeature> TryResolve(string spaceName)
        {
            FSharpOption<IServerSpace> space = spacesService.TryGetSpace(spaceName);
            // An unknown space name gives None without asking the cloud service.
            return space == null ? null : spaceGatewayCloudService.TryGetCloudServices(space.Value);
        }

        public SpaceFeatureState<IWebAutomationFeature> GetFeatureState(IServerSpace space) => spaceGatewayCloudService.GetFeatureState(space);

        public FSharpOption<IWebAutomationFeature> TryResolveByFqn(GatewayWebSpaceFqn gatewayWebSpaceFqn)
        {
            // Reads the web space record matching the GatewayWebSpaceFqn inside a database read.
            // If no record is found, or its SpaceId has no server space, the lookup ends with
            // None.
            FSharpOption<WebSpaceEntity> gwfSpaceEntity = dbContext.ExecuteRead<FSharpOption<WebSpaceEntity>>(
                new WebSpaceLookup.WebSpaceByFqnQuery(gatewayWebSpaceFqn).Invoke);

            if (gwfSpaceEntity != null)
            {
                FSharpOption<IServerSpace> serverSpace = spacesService.TryGetSpace(gwfSpaceEntity.Value.SpaceId);
                if (serverSpace != null)
                {
                    return spaceGatewayCloudService.TryGetCloudServices(serverSpace.Value);
                }
                return null;
            }
            return null;
        }
    }
}
