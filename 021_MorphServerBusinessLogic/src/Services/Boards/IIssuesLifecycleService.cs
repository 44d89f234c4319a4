using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.Boards;

/// <summary>
/// Starts and stops issue handling, and follows the catalog state of each space.
/// </summary>
public interface IIssuesLifecycleService
{
    Task StartAsync();

    Task ShutdownAsync();

    void NotifyCatalogStateChanged(string spaceName, bool isCatalogActive);
}

