/*
 * Full description of one task: identity, mode and per-mode settings, name and note, enablement,
 * schedules and triggers, concurrency, group, owner, and the run-time, retry and diagnostic log
 * policies. ModeConfigurations has one slot per TaskModeDto value. Every property carries an
 * explicit camel-case JSON name.
 */
using System;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;
using Morph.Server.Dto.V1.Tasks.Schedules;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.Dto.V1.Tasks.DiagnosticLog;
using Morph.Server.Dto.V1.Owners;
using Morph.Server.Dto.V1.Tasks.RunTimeLimit;
using Morph.Server.Dto.V1.Tasks.RetryOnFailure;

namespace Morph.Server.Dto.V1.Tasks;

public class TaskConfigurationDto
{
	[JsonProperty("id")]
	public Guid Id { get; set; }

	[JsonProperty("taskMode")]
	public TaskModeDto TaskMode { get; set; }

	/// <summary>
	/// Holds one optional block per mode; blocks left null are dropped from the JSON by
	/// TaskModeConfigurationsDto's settings.
	/// </summary>
	[JsonProperty("modeConfigurations")]
	public TaskModeConfigurationsDto ModeConfigurations { get; set; }

	[JsonProperty("name")]
	public string Name { get; set; } = string.Empty;

	[JsonProperty("note")]
	public string Note { get; set; } = string.Empty;

	[JsonProperty("enabled")]
	public bool Enabled { get; set; }

	[JsonProperty("reloadWebhookUrl")]
	public string ReloadWebhookUrl { get; set; } = string.Empty;

	[JsonProperty("generateReport")]
	public bool GenerateReport { get; set; }

	[JsonProperty("nextRunText")]
	public string NextRunText { get; set; } = string.Empty;

	[JsonProperty("isGetTriggerEnabled")]
	public bool IsGetTriggerEnabled { get; set; }

	/// <summary>
	/// Schedules and Triggers are typed by their base DTOs and have no initializer, so they stay
	/// null unless set.
	/// </summary>
	[JsonProperty("schedules")]
	public ScheduleBaseDto[] Schedules { get; set; }

	[JsonProperty("triggers")]
	public TriggerBaseDto[] Triggers { get; set; }

	[JsonProperty("simultaneousRuns")]
	public int SimultaneousRuns { get; set; }

	[JsonProperty("isRunnable")]
	public bool IsRunnable { get; set; }

	/// <summary>
	/// Group and Owner have no initializer either and may be null.
	/// </summary>
	[JsonProperty("group")]
	public string Group { get; set; }

	[JsonProperty("owner")]
	public OwnerRefDto Owner { get; set; }

	/// <summary>
	/// Defaults to the object TaskRunTimeLimitConfigDto.NoLimit() returns, so a new instance never
	/// starts with a null limit.
	/// </summary>
	[JsonProperty("runTimeLimit")]
	public TaskRunTimeLimitConfigDto RunTimeLimit { get; set; } = TaskRunTimeLimitConfigDto.NoLimit();

	/// <summary>
	/// Likewise defaults to TaskRetryOnFailureConfigDto.NoRetry() rather than null.
	/// </summary>
	[JsonProperty("retryOnFailure")]
	public TaskRetryOnFailureConfigDto RetryOnFailure { get; set; } = TaskRetryOnFailureConfigDto.NoRetry();

	/// <summary>
	/// Uses the update DTO type for the diagnostic log settings and starts with a fresh instance.
	/// </summary>
	[JsonProperty("diagnosticLogConfiguration")]
	public TaskDiagnosticLogConfigurationUpdateDto DiagnosticLogConfiguration { get; set; } = new TaskDiagnosticLogConfigurationUpdateDto();
}
