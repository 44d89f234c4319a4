/*
 * Analysis view definition as XML, plus a flag for whether saving is allowed.
 */
namespace Morph.Server.Dto.V1.AnalysisView;

public sealed class AnalysisViewDto
{
	public string AnalysisViewXml { get; set; }

	public bool CanSave { get; set; }
}
