/*
 * Creates an AgentFileSystemProvider for one space, rooted at the given folder.
 */
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.SftpServer;

public interface IAgentFileSystemProviderFactory
{
    AgentFileSystemProvider CreateProvider(IServerSpace serverSpace, string rootFolder);

}
