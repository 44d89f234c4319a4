/*
 * Converts file-events listener trigger configurations between the server's model types and the
 * web API's DTOs. Create and update requests become a FileSystemListenerConfiguration. A create
 * request gets a new id owned by the task, while an update keeps the original id; both generate a
 * new document version. ToDto and ToUpdateRequestDto go the other way. The file event is a
 * nullable DTO enum that MapFileEvent turns into an F# union case, and MapFileEventToDto turns it
 * back; each throws NotSupportedException outside the three known cases.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using System;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

public static class FileEventsListenerTriggerDtoMapper
{


    /// <summary>
    /// DelayBeforeFiring is optional, and a missing value becomes TaskTimeSpan.None. The filter,
    /// the file event and WatchFolder are required. Arguments are evaluated in the order written,
    /// so a missing filter (ArgumentNullException) or file event (NotSupportedException) is
    /// reported before a missing watch folder, which throws a plain Exception.
    /// </summary>
    public static TriggerSourceConfiguration ToModel(Guid taskId, CreateFileEventsListenerTriggerRequestDto fileEventsListenerRequestDto)
    {
        if (fileEventsListenerRequestDto == null)
            throw new ArgumentNullException(nameof(fileEventsListenerRequestDto));



        return new FileSystemListenerConfiguration(id: CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(taskId)),
                                                   @switch: TriggerSwitchDtoMapper.ToModel(fileEventsListenerRequestDto.Switch),
                                                   notes: fileEventsListenerRequestDto.Notes.SomeIfNotNullOrEmptyString(),
                                                   delayBeforeFiring: fileEventsListenerRequestDto.DelayBeforeFiring != null ? TaskTimeSpanDtoMapper.BuildTaskTimeSpan(fileEventsListenerRequestDto.DelayBeforeFiring) : Scheduler.TaskTimeSpan.None,
                                                   filter: ToFilterModel(fileEventsListenerRequestDto.Filter),
                                                   documentVersion: DocumentVersion.GenerateNew(),
                                                   fileEvent: MapFileEvent(fileEventsListenerRequestDto.FileEvent),
                                                   watchFolder: fileEventsListenerRequestDto.WatchFolder ?? throw new Exception("WatchFolder is required"));
    }

    /// <summary>
    /// Uses the same rules as the create overload, but the id comes from originalConfiguration
    /// rather than being generated. Fields absent from the request are not copied from the
    /// original.
    /// </summary>
    public static TriggerSourceConfiguration ToModel(TriggerSourceConfiguration originalConfiguration, UpdateFileEventsListenerTriggerRequestDto fileEventsListenerRequestDto)
    {
        if (fileEventsListenerRequestDto == null)
            throw new ArgumentNullException(nameof(fileEventsListenerRequestDto));



        return new FileSystemListenerConfiguration(id: originalConfiguration.Id,
                                                   @switch: TriggerSwitchDtoMapper.ToModel(fileEventsListenerRequestDto.Switch),
                                                   notes: fileEventsListenerRequestDto.Notes.SomeIfNotNullOrEmptyString(),
                                                   delayBeforeFiring: fileEventsListenerRequestDto.DelayBeforeFiring != null ? TaskTimeSpanDtoMapper.BuildTaskTimeSpan(fileEventsListenerRequestDto.DelayBeforeFiring) : Scheduler.TaskTimeSpan.None,
                                                   filter: ToFilterModel(fileEventsListenerRequestDto.Filter),
                                                   documentVersion: DocumentVersion.GenerateNew(),
                                                   fileEvent: MapFileEvent(fileEventsListenerRequestDto.FileEvent),
                                                   watchFolder: fileEventsListenerRequestDto.WatchFolder ?? throw new Exception("WatchFolder is required"));
    }

    /// <summary>
    /// Every filter field is converted, whatever its IsChecked state, so the client receives
    /// unchecked criteria too.
    /// </summary>
    private static FileEventsListenerFilterDto ToFilterDto(FileSystemListenerFilter model)
    {
        if (model == null)
            throw new ArgumentNullException(nameof(model));

        return new FileEventsListenerFilterDto
        {
            FileExtensions = FilterFieldDataDtoMapper.ToDto(model.FileExtensions),
            FileNameContains = FilterFieldDataDtoMapper.ToDto(model.FileNameContains),
            FileSizeGreaterThanKb = FilterFieldDataDtoMapper.ToDto(model.FileSizeGreaterThanKb),
            FileSizeLessThanKb = FilterFieldDataDtoMapper.ToDto(model.FileSizeLessThanKb)
        };
    }

    private static FileSystemListenerFilter ToFilterModel(FileEventsListenerFilterDto filter)
    {
        if (filter == null)
            throw new ArgumentNullException(nameof(filter));

        // The positional arguments follow the constructor's order, which takes name-contains
        // before extensions, so this list is not in the same order as the DTO properties in
        // ToFilterDto.
        return new FileSystemListenerFilter(

            FilterFieldDataDtoMapper.ToModel(filter.FileNameContains),
            FilterFieldDataDtoMapper.ToModel(filter.FileExtensions),
            FilterFieldDataDtoMapper.ToModel(filter.FileSizeGreaterThanKb),
            FilterFieldDataDtoMapper.ToModel(filter.FileSizeLessThanKb)
        );
    }

    /// <summary>
    /// A null event, meaning the request named none, falls to the discard arm and throws. It is not
    /// given a default.
    /// </summary>
    private static FileEventsNotifySource MapFileEvent(FileEventDto? dto) =>
        dto switch
        {
            FileEventDto.FileAppears => FileEventsNotifySource.FileAppears,
            FileEventDto.FileChanges => FileEventsNotifySource.FileChanges,
            FileEventDto.FileDeleted => FileEventsNotifySource.FileDeleted,
            _ => throw new NotSupportedException()
        };


    private static FileEventDto MapFileEventToDto(FileEventsNotifySource model)
    {
        var unionCases = model;
        // The F# union case is tested through its generated Is properties. A case not matched here
        // reaches the throw below.
        if (unionCases.IsFileAppears)
            return FileEventDto.FileAppears;
        else if (unionCases.IsFileChanges)
            return FileEventDto.FileChanges;
        else if (unionCases.IsFileDeleted)
            return FileEventDto.FileDeleted;

        throw new NotSupportedException();
    }


    /// <summary>
    /// Both arguments are null-checked first. Unlike the fake-poller mapper, the trigger data is
    /// passed to the status mapper without wrapping it in an option. The filter is included only
    /// when the Filter segment flag is set.
    /// </summary>
    public static FileEventsListenerTriggerDto ToDto(TriggerSegmentDto segments, FileSystemListenerConfiguration configuration, TriggerDataModel triggerDataModel)
    {
        if (configuration == null)
            throw new ArgumentNullException(nameof(configuration));

        if (triggerDataModel == null)
            throw new ArgumentNullException(nameof(triggerDataModel));

        return new FileEventsListenerTriggerDto()
        {
            DelayBeforeFiring = TaskTimeSpanDtoMapper.BuildTaskTimeSpanDto(configuration.DelayBeforeFiring),
            Filter = segments.HasFlag(TriggerSegmentDto.Filter) ? ToFilterDto(configuration.Filter) : null,
            Switch = TriggerSwitchDtoMapper.ToDto(configuration.Switch),
            Description = configuration.Description,
            Notes = configuration.Notes.AsNullableString(),
            TriggerId = configuration.Id.AsString(),
            Status = TriggerStatusDtoMapper.ToListenerStatusDto(triggerDataModel),
            FileEvent = MapFileEventToDto(configuration.FileEvent),
            WatchFolder = configuration.WatchFolder
        };
    }

    /// <summary>
    /// The filter is always included here, so a configuration without one throws from ToFilterDto.
    /// TriggerId, Description and Status are omitted because the request describes only editable
    /// fields.
    /// </summary>
    public static UpdateFileEventsListenerTriggerRequestDto ToUpdateRequestDto(FileSystemListenerConfiguration configuration)
    {
        if (configuration == null)
            throw new ArgumentNullException(nameof(configuration));

        return new UpdateFileEventsListenerTriggerRequestDto()
        {
            DelayBeforeFiring = TaskTimeSpanDtoMapper.BuildTaskTimeSpanDto(configuration.DelayBeforeFiring),
            Filter = ToFilterDto(configuration.Filter),
            Switch = TriggerSwitchDtoMapper.ToDto(configuration.Switch),
            Notes = configuration.Notes.AsNullableString(),
            FileEvent = MapFileEventToDto(configuration.FileEvent),
            WatchFolder = configuration.WatchFolder
        };
    }
}
