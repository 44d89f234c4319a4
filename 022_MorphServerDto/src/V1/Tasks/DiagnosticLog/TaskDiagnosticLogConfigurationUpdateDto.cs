/*
 * A flat, mutable input shape for changing the diagnostic log setting. It holds a type name plus
 * an optional file path.
 */
using System;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.DiagnosticLog;

public class TaskDiagnosticLogConfigurationUpdateDto
{
	public string Type { get; set; }

	public string? FullFilePath { get; set; }

	public TaskDiagnosticLogConfigurationUpdateDto()
	{
		// An instance whose Type is never assigned keeps the Disabled variant's name.
		Type = TaskDiagnosticLogConfigurationDetailsDto.Disabled.SubTypeName;
	}
}
