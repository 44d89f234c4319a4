/*
 * Controls the SFTP server. It reads the server state, starts the server when it is enabled,
 * enables it, and disables it within a timeout in milliseconds. It also creates per-space file
 * system providers and manages user sessions by closing them or remounting their drives. Because
 * it inherits ISftpSpaceUnregisterCallback, it also serves as the space unregister callback.
 */
using Morph.Server.BusinessLogic.Model.SftpServer;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.BusinessLogic.Services.SftpServer;

public interface ISftpServerService : ISftpSpaceUnregisterCallback
{
    SftpServerState GetState();
    Task StartServerIfEnabled(CancellationToken cancellationToken);
    Task<SftpServerState> EnableServerAsync(CancellationToken cancellationToken);
    Task<SftpServerState> DisableServerAsync(int millisecondsTimeout, CancellationToken cancellationToken);
    
    Task<AgentFileSystemProvider> CreateProviderAsync(string spaceName, string rootFolder, CancellationToken cancellationToken);
    
    ValueTask CloseSessionAsync(UserSessionId sessionId, CancellationToken cancellationToken);
    /// <summary>
    /// Remounting one session takes that session's effective permissions, while
    /// RemountAllSessionsDrivesAsync takes neither a session nor a cancellation token.
    /// </summary>
    ValueTask RemountUserDrivesAsync(UserSessionId sessionId, IEffectivePermissions effectivePermissions, CancellationToken cancellationToken);
    
    ValueTask RemountAllSessionsDrivesAsync();
}
