/*
 * Listener trigger for file events: adds the watched event and a required watch folder to the
 * shared delay, filter and status.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public sealed class FileEventsListenerTriggerDto :
    ListenerTriggerDto<FileEventsListenerFilterDto>
{
    public override TriggerTypeDto TriggerType => TriggerTypeDto.FileEventsListener;

    [JsonProperty("fileEvent")]
    public FileEventDto? FileEvent { get; set; }

    [Required]
    [JsonProperty("watchFolder")]
    public string? WatchFolder { get; set; } = null!;
}
