/*
 * Creates location services backed by a computing agent's drive mapping manager. ForSpace uses the
 * agent resolved for the given space, and ForComputer uses the default agent. Each call builds a
 * new service object, so callers hold no shared state through this class.
 */
using Morph.Server.BusinessLogic.Interfaces;
using System;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Spaces;

namespace Morph.Server.BusinessLogic.Services
{
    public class LocationsResolvingService : ILocationsResolvingService
    {
        private readonly IComputingAgentResolvingService _computingAgentResolvingService;

        public LocationsResolvingService(IComputingAgentResolvingService computingAgentResolvingService)
        {
            _computingAgentResolvingService = computingAgentResolvingService;
        }

        public ISpaceLocationsService ForSpace(IServerSpace serverSpace)
        {
            if (serverSpace == null)
            {
                throw new ArgumentNullException(nameof(serverSpace));
            }

            // Each space may map to a different agent, so the drive mappings differ per space.
            var computingAgent = _computingAgentResolvingService.ResolveAgent(serverSpace);
            return new SpaceLocationsService(serverSpace, computingAgent.DriveMappingManager);
        }

        public IComputerLocationsService ForComputer()
        {
            return new ComputerLocationsService(_computingAgentResolvingService.ResolveDefaultAgent().DriveMappingManager);
        }
    }
}
