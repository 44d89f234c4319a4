/*
 * Wraps one diagnostic log details object. Its type string and the object itself are exposed as
 * the "type" and "details" JSON properties, so the discriminator sits beside the payload.
 */
using System;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.DiagnosticLog;

public class TaskDiagnosticLogConfigurationDto
{
	/// <summary>
	/// Assigned once in the constructor and never null afterwards.
	/// </summary>
	private readonly TaskDiagnosticLogConfigurationDetailsDto _detailsDto;

	/// <summary>
	/// The type is read from the details on every access rather than stored, so it cannot disagree
	/// with the payload.
	/// </summary>
	[JsonProperty("type")]
	public string Type => _detailsDto.Type;

	[JsonProperty("details")]
	public TaskDiagnosticLogConfigurationDetailsDto Details => _detailsDto;

	public TaskDiagnosticLogConfigurationDto(TaskDiagnosticLogConfigurationDetailsDto detailsDto)
	{
		// Rejecting null here keeps the Type getter from throwing a NullReferenceException later.
		_detailsDto = detailsDto ?? throw new ArgumentNullException(nameof(detailsDto));
	}
}
