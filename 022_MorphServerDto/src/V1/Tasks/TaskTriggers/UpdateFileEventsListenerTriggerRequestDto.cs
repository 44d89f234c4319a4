/*
 * Update request for a file-events listener trigger, matching the create request: a file event,
 * and a watch folder that is required and must pass FullyQualifiedPathRequired.
 */
using Morph.Server.Dto.Validators;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public sealed class UpdateFileEventsListenerTriggerRequestDto :
    CreateListenerTriggerRequestBaseDto<FileEventsListenerFilterDto>
{
    [JsonProperty("fileEvent")]
    public FileEventDto? FileEvent { get; set; }

    [Required]
    [FullyQualifiedPathRequired]
    [JsonProperty("watchFolder")]
    public string? WatchFolder { get; set; } = null!;
}
