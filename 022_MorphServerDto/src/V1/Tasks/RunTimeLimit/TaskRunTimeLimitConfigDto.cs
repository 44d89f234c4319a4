using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Tasks.RunTimeLimit;

/// <summary>
/// TaskTimeSpan only applies when LimitType imposes a limit.
/// </summary>
public sealed class TaskRunTimeLimitConfigDto
{
	[JsonProperty("limitType")]
	[JsonConverter(typeof(StringEnumConverter))]
	public TaskRunTimeLimitTypeDto LimitType { get; set; }

	[JsonProperty("taskTimeSpan")]
	public TaskTimeSpanDto? TaskTimeSpan { get; set; }

	/// <summary>
	/// Creates a no-limit configuration that allows unlimited task execution time.
	/// </summary>
	/// <returns>A TaskRunTimeLimitConfigDto configured with no time restrictions.</returns>
	public static TaskRunTimeLimitConfigDto NoLimit() =>
		new()
		{
			LimitType = TaskRunTimeLimitTypeDto.NoLimit,
		};
}
