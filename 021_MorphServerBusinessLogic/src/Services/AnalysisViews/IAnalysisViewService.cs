using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.AnalysisViews;

/// <summary>
/// Read/write entry-point for an analysis view, projected to a <seealso cref="AnalysisViewLayout"/>.
/// </summary>
public interface IAnalysisViewService
{
    /// <summary>
    /// Reads the analysis view of the asset identified by <paramref name="provenance"/>.
    /// </summary>
    Task<AnalysisViewReadResult> Get(
        IServerSpace space,
        AnalysisViewProvenance provenance,
        InitiatorContext initiator,
        CancellationToken token);

    /// <summary>
    /// Writes <paramref name="layout"/> as the analysis view of the asset identified by
    /// <paramref name="provenance"/>.
    /// </summary>
    Task<AnalysisViewReadResult> Save(
        IServerSpace space,
        AnalysisViewProvenance provenance,
        AnalysisViewLayout layout,
        InitiatorContext initiator,
        CancellationToken token);
}
