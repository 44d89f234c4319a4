using System.ComponentModel;

namespace Morph.CSContracts.Catalog.Results;

/// <summary>
/// Data set computed by a published project.
/// </summary>
[Description("Computed result table of published project.")]
public class ComputedDatasetResult : ComputedResultBase
{    
	/// <summary>
	/// Uses ComputedResultBase, so its project path identifies the published project that computes
	/// the table.
	/// </summary>
	public ComputedDatasetResult()
	{ }
}
