/*
 * Create request for a file-events listener trigger. It adds the file event and a watch folder to
 * the inherited filter and delay; the watch folder must be present and pass
 * FullyQualifiedPathRequired.
 */
using Morph.Server.Dto.Validators;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public sealed class CreateFileEventsListenerTriggerRequestDto :
    CreateListenerTriggerRequestBaseDto<FileEventsListenerFilterDto>
{
    [JsonProperty("fileEvent")]
    public FileEventDto? FileEvent { get; set; }

    [Required]
    [FullyQualifiedPathRequired]
    [JsonProperty("watchFolder")]
    public string? WatchFolder { get; set; } = null!;
}
