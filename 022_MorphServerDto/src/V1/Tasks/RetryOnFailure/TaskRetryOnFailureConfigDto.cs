using Newtonsoft.Json;
using TaskTimeSpanDto = Morph.Server.Dto.V1.Tasks.RunTimeLimit.TaskTimeSpanDto;

namespace Morph.Server.Dto.V1.Tasks.RetryOnFailure;

/// <summary>
/// RetryTimes and RetryDelayTime are left out of the JSON when null.
/// </summary>
public class TaskRetryOnFailureConfigDto
{
	[JsonProperty("retryType")]
	public TaskOnFailureRetryTypeDto RetryType { get; set; }
	
	[JsonProperty("retryTimes", NullValueHandling = NullValueHandling.Ignore)]
	public int? RetryTimes { get; set; }
	
	[JsonProperty("retryDelayTime", NullValueHandling = NullValueHandling.Ignore)]
	public TaskTimeSpanDto? RetryDelayTime { get; set; }
	
	/// <summary>
	/// Creates a no-retry configuration that prevents retrying failed tasks.
	/// </summary>
	/// <returns>A TaskRetryOnFailureConfigDto configured for no retries.</returns>
	public static TaskRetryOnFailureConfigDto NoRetry() =>
		new()
		{
			RetryType = TaskOnFailureRetryTypeDto.NoRetry,
			RetryTimes = null,
			RetryDelayTime = null,
		};
}
