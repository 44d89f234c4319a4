/*
 * Describes one space's SFTP feature: its raw and normalized space names, its file system
 * provider, its root folder, and an asynchronous shutdown.
 */
namespace Morph.Server.BusinessLogic.Services.SftpServer;

public interface ISftpServerFeature
{
    string SpaceName { get; }
    string SpaceNameNormalized { get; }
    
    AgentFileSystemProvider FileSystemProvider { get; }
    
    string RootFolder { get; }

    
    Task ShutdownAsync();
}
