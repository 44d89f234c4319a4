#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Service for retrieving and storing endpoint metrics snapshots
/// </summary>
public interface IEndpointMetricsDataService
{
    /// <summary>
    /// Retrieves metrics snapshot
    /// </summary>
    Models.EndpointMetricsXmlSnapshot GetSnapshot();

    /// <summary>
    /// Stores metrics snapshot
    /// </summary>
    /// <param name="snapshot"></param>
    void SaveSnapshot(Models.EndpointMetricsXmlSnapshot snapshot);
}
