using Morph.Server.FSLogic.Models.DriveMapping;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Manages network drives using Windows's Net. API
/// </summary>
public interface IDriveMappingManager
{
    /// <summary>
    /// Gets collection of network drives defined 
    /// </summary>
    ReadOnlyCollection<NetworkDrive> Items { get; }

    /// <summary>
    /// Asynchronously gets free drives available for mapping
    /// </summary>
    /// <param name="cancellationToken"></param>
    Task<string[]> GetAvailableDrivesForMappingAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Asynchronously maps a new network drive to a network share
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    Task<NetworkDrive> MapDriveAsync(MapDriveRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Asynchronously unmaps a network drive
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    Task<NetworkDrive> UnmapDriveAsync(UnMapDriveRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Asynchronously restores a network drive from a cached removal candidate
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    Task<NetworkDrive> UndoRemovalAsync(UndoDriveRemovalRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Asynchronously refreshes info about all mapped drives that
    /// are available at the time of refreshing
    /// </summary>
    /// <param name="cancellationToken"></param>
    Task RefreshDrivesAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Asynchronously puts all pinned drives to the removal candidates list
    /// </summary>
    /// <param name="cancellationToken"></param>
    Task PackAllRemovalCandidatesAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Asynchronously gets available information about local drives, which can be targeted for network drive mapping
    /// </summary>
    /// <param name="cancellationToken"></param>
    Task<LocalDriveInfo[]> GetLocalDrivesAsync(CancellationToken cancellationToken);
}
