/*
 * Values a client sends to update a task configuration. TaskMode and SimultaneousRuns are
 * nullable, so they can be left unspecified, while the bool flags always carry a value and default
 * to false.
 */
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;
using Morph.Server.Dto.V1.Owners;
using Morph.Server.Dto.V1.Tasks.DiagnosticLog;
using Morph.Server.Dto.V1.Tasks.RetryOnFailure;
using Morph.Server.Dto.V1.Tasks.RunTimeLimit;

namespace Morph.Server.Dto.V1.Tasks;

public class TaskConfigurationUpdateRequestDto : IHaveOwnerAssignment
{
	public TaskModeDto? TaskMode { get; set; }

	public TaskModeConfigurationsDto ModeConfigurations { get; set; }

	public bool GenerateReport { get; set; }

	public bool IsGetTriggerEnabled { get; set; }

	public int? SimultaneousRuns { get; set; }

	public string Group { get; set; }

	/// <summary>
	/// Fulfils IHaveOwnerAssignment through this settable property.
	/// </summary>
	[JsonProperty("owner")]
	public OwnerAssignmentDto Owner { get; set; }

	public string Note { get; set; } = string.Empty;

	/// <summary>
	/// The policy members default as in TaskConfigurationDto, so an omitted policy starts as no
	/// limit, no retry and a fresh log setup rather than null.
	/// </summary>
	public TaskRunTimeLimitConfigDto RunTimeLimit { get; set; } = TaskRunTimeLimitConfigDto.NoLimit();

	public TaskRetryOnFailureConfigDto RetryOnFailure { get; set; } = TaskRetryOnFailureConfigDto.NoRetry();

	public TaskDiagnosticLogConfigurationUpdateDto DiagnosticLogConfiguration { get; set; } = new TaskDiagnosticLogConfigurationUpdateDto();
}
