using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.ComputingAgents.Models.DatasetOps;

namespace Morph.Server.BusinessLogic.Services.DatasetOperations;

/// <summary>
/// Applies <see cref="DatasetAppendRequest"/> to the <see cref="DatasetManifest"/>
/// linked to a board and persists it back. Verifies the source panel belongs to the
/// target board, recomputes the SQL, and updates the manifest's frozen column signature.
/// </summary>
public interface IDatasetOperationsUtility
{
    /// <summary>
    /// Both operations take a cancellation token; the request carries the board and source panel
    /// that are checked to belong together.
    /// </summary>
    DatasetAppendResult Append(DatasetAppendRequest request, CancellationToken token);
    /// <summary>
    /// Separate from Append, so building a chart dataset has its own request and result types.
    /// </summary>
    BoardChartDatasetResult CreateChartDataset(BoardChartDatasetRequest request, CancellationToken token);
}
