/*
 * Data contract for a computed state result: value text, the meaning's key, display name and
 * color, update time and errors. Unlike the metric result, it holds no numeric value or
 * thresholds.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public sealed class CatalogComputedStateDto
{
	[DataMember(Name = "errors")]
	public string[]? Errors { get; set; }

	[DataMember(Name = "failedValueText")]
	public string? FailedValueText { get; set; }

	[DataMember(Name = "valueText")]
	public string? ValueText { get; set; }

	[DataMember(Name = "meaningKey")]
	public string? MeaningKey { get; set; }

	[DataMember(Name = "meaningDisplayName")]
	public string? MeaningDisplayName { get; set; }

	[DataMember(Name = "meaningColor")]
	public string? MeaningColor { get; set; }

	/// <summary>
	/// Kept as a string like the metric's LastUpdatedUTC, with no parsing here.
	/// </summary>
	[DataMember(Name = "lastUpdatedUTC")]
	public string? LastUpdatedUTC { get; set; }
}
