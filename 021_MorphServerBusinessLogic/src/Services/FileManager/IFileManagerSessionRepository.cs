/*
 * Holds FileManagerSession objects keyed by session context: a new one is created asynchronously,
 * a given one is registered, and an existing one is looked up synchronously.
 */
namespace Morph.Server.BusinessLogic.Services.FileManager;

public interface IFileManagerSessionRepository
{
    Task<FileManagerSession> CreateNewSession(FileManagerSessionContext sessionContext, CancellationToken cancellationToken);
    FileManagerSession GetExistingSession(FileManagerSessionContext sessionContext);
    FileManagerSession RegisterNewSession(FileManagerSessionContext sessionContext, FileManagerSession session);
}
