/*
 * Unregisters a space from SFTP by name; ISftpServerService inherits this interface.
 */
namespace Morph.Server.BusinessLogic.Services.SftpServer;

public interface ISftpSpaceUnregisterCallback
{
    Task UnregisterSpaceAsync(string spaceName, CancellationToken cancellationToken);
}
