/*
 * Builds one AgentFileSystemProvider per call for a given server space and root folder. Each
 * provider gets the same event pipe, authorization, file retrieval, agent resolving and spaces
 * services held by this factory. The factory is registered as a singleton, so every provider it
 * creates shares those service instances.
 */
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using System;

namespace Morph.Server.BusinessLogic.Services.SftpServer
{
    public class AgentFileSystemProviderFactory(IEventBusPipe<AgentFileSystemProvider> eventBusPipe, 
        IServerFileRetrieverService serverFileRetrieverService, 
        IComputingAgentResolvingService computingAgentResolvingService, 
        ISpacesService spacesService, 
        ISftpServerAuthorizationService authorizationService) : IAgentFileSystemProviderFactory
    {
        private readonly IEventBusPipe<AgentFileSystemProvider> _eventBusPipe = eventBusPipe;
        private readonly ISftpServerAuthorizationService _authorizationService = authorizationService;
        private readonly IServerFileRetrieverService _serverFileRetrieverService = serverFileRetrieverService;
        private readonly IComputingAgentResolvingService _computingAgentResolvingService = computingAgentResolvingService;
        private readonly ISpacesService _spacesService = spacesService;

        /// <summary>
        /// A null space or folder is rejected up front, but an empty folder string is accepted.
        /// Only the space's name is passed on, not the space object.
        /// </summary>
        public AgentFileSystemProvider CreateProvider(Morph.Server.FSLogic.Models.IServerSpace serverSpace, string rootFolder)
        {
            if (serverSpace == null)
                throw new ArgumentNullException(nameof(serverSpace));
            if (rootFolder == null)
                throw new ArgumentNullException(nameof(rootFolder));

            return new AgentFileSystemProvider(
                serverSpace.Name, rootFolder, _eventBusPipe, _authorizationService, _serverFileRetrieverService, _computingAgentResolvingService, _spacesService);
        }
    }
}
