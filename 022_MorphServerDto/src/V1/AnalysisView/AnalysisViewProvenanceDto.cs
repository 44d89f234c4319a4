/*
 * Where a saved analysis view came from: catalog item, query or source result, each optional.
 */
namespace Morph.Server.Dto.V1.AnalysisView;

public sealed class AnalysisViewProvenanceDto
{
	public System.Guid? CatalogItemId { get; set; }

	public System.Guid? QueryId { get; set; }

	public string SourceResultId { get; set; }
}
