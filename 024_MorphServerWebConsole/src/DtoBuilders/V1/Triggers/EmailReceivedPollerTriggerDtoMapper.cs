/*
 * Converts email-received-poller trigger data between the web DTOs and the trigger configuration
 * model, in both directions. Creating a trigger generates a new composite id owned by a job for
 * the given task. Updating keeps only the id of the existing configuration. Both paths stamp a
 * freshly generated document version. The reverse direction rebuilds either an update request or a
 * display DTO from a stored configuration. Private helpers translate the folder, filter, read
 * state and attachment state between DTO enums and model values, and throw NotSupportedException
 * for values they do not map.
 */
using Morph.FSContracts;
using Morph.Server.Dto.V1.Tasks.TaskTriggers.EmailReceivedPoller;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

public static class EmailReceivedPollerTriggerDtoMapper
{
    /// <summary>
    /// Every field except the id and version comes from the request. Notes go through
    /// OptionExt.SomeIfNotNullOrEmptyString, so the model holds notes as an option rather than a
    /// raw string.
    /// </summary>
    public static TriggerSourceConfiguration ToModel(Guid taskId, CreateEmailReceivedPollerTriggerRequestDto emailReceivedEmailReceivedPollerRequestDto)
    {
        return new EmailReceivedPollerConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(taskId)),
            TriggerSwitchDtoMapper.ToModel(emailReceivedEmailReceivedPollerRequestDto.Switch),
            OptionExt.SomeIfNotNullOrEmptyString(emailReceivedEmailReceivedPollerRequestDto.Notes),
            TaskTimeSpanDtoMapper.BuildTaskTimeSpan(emailReceivedEmailReceivedPollerRequestDto.PollingInterval),
            TriggerConnectorDtoMapper.ToModel(emailReceivedEmailReceivedPollerRequestDto.ConnectorName),
            ToFilterModel(emailReceivedEmailReceivedPollerRequestDto.Filter),
            ToFolderModel(emailReceivedEmailReceivedPollerRequestDto.Folder),
            DocumentVersion.GenerateNew());
    }

    /// <summary>
    /// A request with no folder gets Inbox. For FolderKindDto.Other, Name is dereferenced with the
    /// null-forgiving operator, so callers must supply a name whenever they choose Other.
    /// </summary>
    private static EmailReceivedPolledFolder ToFolderModel(FolderDto? folder)
    {
        if (folder is null)
            return EmailReceivedPolledFolder.Inbox;

        return folder.FolderKind switch
        {
            FolderKindDto.Inbox => EmailReceivedPolledFolder.Inbox,
            FolderKindDto.Other => EmailReceivedPolledFolder.NewCustom(folder.Name!),
            _ => throw new NotSupportedException("FolderKind is not supported")
        };
    }

    /// <summary>
    /// The Custom case is tested before IsInbox. A custom folder comes back as Other with its name,
    /// and Inbox comes back with Name left unset. A folder value that matches neither case throws.
    /// </summary>
    private static FolderDto ToFolderDto(EmailReceivedPolledFolder folder)
    {
        if (folder is null)
            throw new ArgumentNullException(nameof(folder));

        if (folder is EmailReceivedPolledFolder.Custom custom)
            return new FolderDto
            {
                FolderKind = FolderKindDto.Other,
                Name = custom.folderName
            };

        if (folder.IsInbox)
            return new FolderDto
            {
                FolderKind = FolderKindDto.Inbox
            };

        throw new NotSupportedException("FolderKind is not supported");
    }

    /// <summary>
    /// Only Id is read from originalConfiguration, and nothing else from it is merged. Every other
    /// setting is replaced from the request, so omitted request values are not carried over. A new
    /// DocumentVersion is generated on every update.
    /// </summary>
    public static TriggerSourceConfiguration ToModel(TriggerSourceConfiguration originalConfiguration,
        UpdateEmailReceivedPollerTriggerRequestDto emailReceivedEmailReceivedPollerRequestDto)
    {
        return new EmailReceivedPollerConfiguration(originalConfiguration.Id,
            TriggerSwitchDtoMapper.ToModel(emailReceivedEmailReceivedPollerRequestDto.Switch),
            OptionExt.SomeIfNotNullOrEmptyString(emailReceivedEmailReceivedPollerRequestDto.Notes),
            TaskTimeSpanDtoMapper.BuildTaskTimeSpan(emailReceivedEmailReceivedPollerRequestDto.PollingInterval),
            TriggerConnectorDtoMapper.ToModel(emailReceivedEmailReceivedPollerRequestDto.ConnectorName),
            ToFilterModel(emailReceivedEmailReceivedPollerRequestDto.Filter),
            ToFolderModel(emailReceivedEmailReceivedPollerRequestDto.Folder),
            DocumentVersion.GenerateNew());
    }

    /// <summary>
    /// The filter is mandatory and a null filter throws. Each of the four fields goes through
    /// FilterFieldDataDtoMapper. For the two enum fields, the mapper also receives a converter and
    /// a producer of a fallback value (ReadState.Read and AttachmentState.WithoutAttachments).
    /// </summary>
    private static EmailReceivedPollerFilter ToFilterModel(EmailReceivedPollerFilterDto filterDto)
    {
        if (filterDto is null)
            throw new ArgumentNullException(nameof(filterDto));

        return new EmailReceivedPollerFilter(
            FilterFieldDataDtoMapper.ToModel(filterDto.SenderIs),
            FilterFieldDataDtoMapper.ToModel(filterDto.EmailSubject),
            FilterFieldDataDtoMapper.ToModel(filterDto.ReadState, Factory, () => ReadState.Read),
            FilterFieldDataDtoMapper.ToModel(filterDto.AttachmentState,
                f => Factory(f), () => AttachmentState.WithoutAttachments));
    }

    /// <summary>
    /// The ReadState and AttachmentState Factory overloads share a name, and C# picks one by
    /// argument type. An enum value without a case, such as an undefined cast integer, throws
    /// NotSupportedException.
    /// </summary>
    private static ReadState Factory(ReadStateDto arg)
    {
        return arg switch
        {
            ReadStateDto.Unread => ReadState.UnRead,
            ReadStateDto.Read => ReadState.Read,
            _ => throw new NotSupportedException($"ReadState {arg} is not supported")
        };
    }

    /// <summary>
    /// The DTO's None is the model's WithoutAttachments. MappingFactory reverses this, so None
    /// round-trips to None.
    /// </summary>
    private static AttachmentState Factory(AttachmentStateDto arg)
    {
        return arg switch
        {
            AttachmentStateDto.Any => AttachmentState.Any,
            AttachmentStateDto.None => AttachmentState.WithoutAttachments,
            AttachmentStateDto.NoneOrImages => AttachmentState.NoneOrImages,
            AttachmentStateDto.NonImage => AttachmentState.NonImage,
            _ => throw new NotSupportedException($"AttachmentState {arg} is not supported")
        };
    }

    /// <summary>
    /// The model property Attachments feeds the DTO property AttachmentState. The MappingFactory
    /// overloads handle the enum-valued fields.
    /// </summary>
    private static EmailReceivedPollerFilterDto ToFilterDto(EmailReceivedPollerFilter model)
    {
        if (model is null)
            throw new ArgumentNullException(nameof(model));

        return new EmailReceivedPollerFilterDto
        {
            SenderIs = FilterFieldDataDtoMapper.ToDto(model.SenderIs),
            EmailSubject = FilterFieldDataDtoMapper.ToDto(model.EmailSubject),
            ReadState = FilterFieldDataDtoMapper.ToDto(model.ReadState, MappingFactory),
            AttachmentState = FilterFieldDataDtoMapper.ToDto(model.Attachments, MappingFactory)
        };
    }

    /// <summary>
    /// The state is probed with IsRead and then IsUnRead. Any other state has no DTO value and
    /// throws.
    /// </summary>
    private static ReadStateDto MappingFactory(ReadState arg)
    {
        var readState = arg;
        if (readState.IsRead)
            return ReadStateDto.Read;

        if (readState.IsUnRead)
            return ReadStateDto.Unread;

        throw new NotSupportedException($"ReadState {arg} is not supported");
    }

    /// <summary>
    /// The checks run in the order Any, NoneOrImages, NonImage, WithoutAttachments, and the first
    /// flag that is true wins. A state reporting none of them throws.
    /// </summary>
    private static AttachmentStateDto MappingFactory(AttachmentState arg)
    {
        var state = arg;
        if (state.IsAny)
            return AttachmentStateDto.Any;

        if (state.IsNoneOrImages)
            return AttachmentStateDto.NoneOrImages;

        if (state.IsNonImage)
            return AttachmentStateDto.NonImage;

        if (state.IsWithoutAttachments)
            return AttachmentStateDto.None;

        throw new NotSupportedException($"AttachmentStateDto {arg} is not supported");
    }

    /// <summary>
    /// The filter and folder are always included here, unlike ToDto. A missing connector name or
    /// missing notes becomes null through OptionMap and AsNullableString.
    /// </summary>
    public static UpdateEmailReceivedPollerTriggerRequestDto ToUpdateRequestDto(EmailReceivedPollerConfiguration configuration)
    {
        if (configuration is null)
            throw new ArgumentNullException(nameof(configuration));

        return new UpdateEmailReceivedPollerTriggerRequestDto
        {
            PollingInterval = TaskTimeSpanDtoMapper.BuildTaskTimeSpanDto(configuration.PollingInterval),
            Filter = ToFilterDto(configuration.Filter),
            Switch = TriggerSwitchDtoMapper.ToDto(configuration.Switch),
            ConnectorName = configuration.ConnectorName.OptionMap(x => x.AsString()).AsNullableString(),
            Notes = configuration.Notes.AsNullableString(),
            Folder = ToFolderDto(configuration.Folder)
        };
    }

    /// <summary>
    /// The filter is mapped only when segments has the Filter flag. For example, segments without
    /// Filter yields Filter = null, and every other field is still filled. The trigger data is
    /// wrapped in an F# Some before the status mapping.
    /// </summary>
    public static EmailReceivedPollerTriggerDto ToDto(TriggerSegmentDto segments, EmailReceivedPollerConfiguration emailReceivedPollerConfiguration, TriggerDataModel triggerDataModel)
    {
        return new EmailReceivedPollerTriggerDto
        {
            PollingInterval = TaskTimeSpanDtoMapper.BuildTaskTimeSpanDto(emailReceivedPollerConfiguration.PollingInterval),
            Filter = segments.HasFlag(TriggerSegmentDto.Filter)
                ? ToFilterDto(emailReceivedPollerConfiguration.Filter)
                : null,
            Switch = TriggerSwitchDtoMapper.ToDto(emailReceivedPollerConfiguration.Switch),
            Connector = TriggerConnectorDtoMapper.ToDto(emailReceivedPollerConfiguration.ConnectorName),
            Description = emailReceivedPollerConfiguration.Description,
            Notes = emailReceivedPollerConfiguration.Notes.AsNullableString(),
            TriggerId = emailReceivedPollerConfiguration.Id.AsString(),
            Status = TriggerStatusDtoMapper.ToListenerStatusDto(Microsoft.FSharp.Core.FSharpOption<TriggerDataModel>.Some(triggerDataModel)),
            Folder = ToFolderDto(emailReceivedPollerConfiguration.Folder)
        };
    }
}
