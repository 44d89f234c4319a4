/*
 * Holds the shapes for a trigger that polls a database table. The create and update requests each
 * carry a table name and an optional condition, declared identically. There is a response DTO
 * fixed to the DbRowsAddedPoller trigger type and an empty filter subtype. The condition type
 * validates itself through IValidatableObject.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.DbRowsAddedPoller;

public sealed class CreateDbRowsAddedPollerTriggerRequestDto : CreateOrUpdateConnectorTriggerRequestBaseDto<DbRowsAddedPollerFilterDto>
{
	/// <summary>
	/// Required rejects null and, by default, empty or whitespace-only strings. MaxLength caps the
	/// name at 1000 characters.
	/// </summary>
	[MaxLength(1000)]
	[Required]
	[JsonProperty("tableName")]
	public string? TableName { get; set; }

	/// <summary>
	/// CanBeNull is only an annotation for tooling, so a missing condition is allowed.
	/// </summary>
	[CanBeNull]
	[JsonProperty("condition")]
	public TriggerConditionDto? Condition { get; set; }
}

public sealed class DbRowsAddedPollerFilterDto : PollerFilterBaseDto
{
}

public sealed class DbRowsAddedPollerTriggerDto : PollerTriggerDto<DbRowsAddedPollerFilterDto>
{
	/// <summary>
	/// A fixed discriminator that callers cannot change.
	/// </summary>
	public override TriggerTypeDto TriggerType => TriggerTypeDto.DbRowsAddedPoller;

	[JsonProperty("tableName")]
	public string? TableName { get; set; }

	[JsonProperty("condition")]
	public TriggerConditionDto? Condition { get; set; }
}

public class TriggerConditionDto : IValidatableObject
{
	[JsonProperty("kind")]
	[JsonConverter(typeof(StringEnumConverter), true)]
	public TriggerConditionKindDto Kind { get; set; }

	/// <summary>
	/// Applies only to <see cref="TriggerConditionKindDto.FieldValueIncreases"/>
	/// </summary>
	[JsonProperty("fieldName", NullValueHandling = NullValueHandling.Ignore)]
	[MaxLength(1000)]
	public string? FieldName { get; set; }

	#region Validation
	/// <summary>
	/// Only one rule is checked. If Kind is FieldValueIncreases and FieldName is "  ", one error is
	/// returned on FieldName. Any other kind yields nothing, even when FieldName is empty.
	/// </summary>
	public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
	{
		if (Kind == TriggerConditionKindDto.FieldValueIncreases && string.IsNullOrWhiteSpace(FieldName))
		{
			// Naming the member attaches the error to FieldName rather than to the whole object.
			yield return new ValidationResult("Field name is required.", [nameof(FieldName)]);
		}
	}
	#endregion
}

public sealed class UpdateDbRowsAddedPollerTriggerRequestDto : CreateOrUpdateConnectorTriggerRequestBaseDto<DbRowsAddedPollerFilterDto>
{
	[MaxLength(1000)]
	[Required]
	[JsonProperty("tableName")]
	public string? TableName { get; set; }

	[CanBeNull]
	[JsonProperty("condition")]
	public TriggerConditionDto? Condition { get; set; }
}
