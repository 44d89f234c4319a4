/*
 * Pairs an optional numeric amount with a unit enum. The JSON has a "value" number and a
 * "measurement" name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Tasks.RunTimeLimit;

public sealed class TaskTimeSpanDto
{
	/// <summary>
	/// No null handling is set on this property, so a null amount is written as an explicit JSON
	/// null.
	/// </summary>
	[JsonProperty("value")]
	public double? Value { get; set; }

	/// <summary>
	/// The enum is written by member name instead of by number.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	[JsonProperty("measurement")]
	public TaskRunTimeLimitMeasurementDto Measurement { get; set; }
}
