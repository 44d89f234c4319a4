/*
 * Request to save an analysis view, pairing its provenance with its layout.
 */
namespace Morph.Server.Dto.V1.AnalysisView;

public sealed class AnalysisViewSaveRequestDto
{
	public AnalysisViewProvenanceDto Provenance { get; set; }

	public AnalysisViewLayoutDto Layout { get; set; }
}
