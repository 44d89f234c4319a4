using Morph.DataDrivers.FileManager.Locations;

namespace Morph.Server.BusinessLogic.Services.FileManager;

public interface IFileManagerSessionResolver
{
    /// <summary>
    /// The resolveForBrowsing flag selects how the location is resolved before the action runs with
    /// the session.
    /// </summary>
    Task ExecuteWithResolvedSession(FileManagerSessionContext sessionContext, bool resolveForBrowsing, Func<FileManagerSession, ILocation, Task> action, CancellationToken cancellationToken);
    Task<TResult> ExecuteWithResolvedSession<TResult>(FileManagerSessionContext sessionContext, bool resolveForBrowsing, Func<FileManagerSession, ILocation, Task<TResult>> action, CancellationToken cancellationToken);
}
