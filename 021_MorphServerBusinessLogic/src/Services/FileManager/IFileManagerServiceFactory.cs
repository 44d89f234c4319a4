/*
 * Creates the objects the file manager works with. It looks up a space's connector by name, builds
 * a FileManagerEngine over a file session pool, and opens FileManagerSession instances. A session
 * can be opened from a full session context or from a space plus a session key, with an optional
 * location descriptor.
 */
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.FileManager;

public interface IFileManagerServiceFactory
{
    DataConnectorBase GetConnectorByNameOrThrow(IServerSpace serverSpace, string connectorName);
    
    Task<FileManagerEngine> CreateEngine(IServerSpace serverSpace, IFileSessionPool fileSessionPool, CancellationToken cancellationToken);

    Task<FileManagerSession> CreateSession(FileManagerSessionContext sessionContext, CancellationToken cancellationToken);
    Task<FileManagerSession> CreateSession(IServerSpace serverSpace, FileManagerSessionKey sessionContext, CancellationToken cancellationToken);
    Task<FileManagerSession> CreateSession(IServerSpace serverSpace, FileManagerSessionKey sessionKey, FileManagerLocationDescriptor descriptor, CancellationToken cancellationToken);

}
