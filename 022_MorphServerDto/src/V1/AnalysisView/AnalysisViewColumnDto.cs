/*
 * One column of an analysis view layout, with an optional width.
 */
namespace Morph.Server.Dto.V1.AnalysisView;

public sealed class AnalysisViewColumnDto
{
	public string ColumnName { get; set; }

	public double? Width { get; set; }
}
