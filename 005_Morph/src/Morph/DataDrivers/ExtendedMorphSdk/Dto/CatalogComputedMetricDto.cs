/*
 * Data contract for a computed metric result. It holds a decimal MainValue and its text,
 * thresholds, zone, update time and error details, all optional.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public sealed class CatalogComputedMetricDto
{
	[DataMember(Name = "errors")]
	public string[]? Errors { get; set; }

	[DataMember(Name = "mainValue")]
	public decimal? MainValue { get; set; }

	[DataMember(Name = "mainValueText")]
	public string? MainValueText { get; set; }

	/// <summary>
	/// Uses decimal like MainValue, so the thresholds and the value share one numeric type.
	/// </summary>
	[DataMember(Name = "thresholds")]
	public decimal[]? Thresholds { get; set; }

	[DataMember(Name = "zone")]
	public string? Zone { get; set; }

	/// <summary>
	/// Kept as a string and not parsed into a date here.
	/// </summary>
	[DataMember(Name = "lastUpdatedUTC")]
	public string? LastUpdatedUTC { get; set; }

	[DataMember(Name = "failedValueText")]
	public string? FailedValueText { get; set; }
}
