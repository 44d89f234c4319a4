using Morph.DataDrivers.FileManager.Locations;

namespace Morph.Server.BusinessLogic.Services.FileManager;

public interface IFileManagerSessionResolver
{
    /// <summary>
    /// The sessionRequired flag (set for browsing) selects how the location is resolved before the action runs
    /// with the session.
    /// </summary>
    Task ExecuteWithResolvedSession(FileManagerSessionContext sessionContext, bool sessionRequired, Func<FileManagerSession, ILocation, Task> action, CancellationToken cancellationToken);
    Task<TResult> ExecuteWithResolvedSession<TResult>(FileManagerSessionContext sessionContext, bool sessionRequired, Func<FileManagerSession, ILocation, Task<TResult>> action, CancellationToken cancellationToken);
}
