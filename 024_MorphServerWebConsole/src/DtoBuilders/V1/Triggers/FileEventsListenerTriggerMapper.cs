/*
 * Maps file-events listener triggers between request DTOs and the stored
 * FileSystemListenerConfiguration by overriding BaseTriggerTypeMapper hooks.
 * FileEventsListenerTriggerDtoMapper does the field conversion in each direction. The create and
 * patch hooks have nothing to await and return completed tasks. A null JSON body becomes a request
 * with an empty filter rather than null.
 */
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.WebConsole.Helper;
namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

public class FileEventsListenerTriggerMapper : BaseTriggerTypeMapper<
    CreateFileEventsListenerTriggerRequestDto,
    UpdateFileEventsListenerTriggerRequestDto,
    FileSystemListenerConfiguration>
{
    public override Type SupportedRequestType => typeof(CreateFileEventsListenerTriggerRequestDto);
    public override Type SupportedConfigurationType => typeof(FileSystemListenerConfiguration);
    public override TriggerTypeDto SupportedTriggerType => TriggerTypeDto.FileEventsListener;

    public override NotificationSourceType GetNotificationSourceType()
    {
        // File events come from a listener source, not a poller or a gateway push.
        return NotificationSourceType.NewListener(ListenerType.FileEventsListener);
    }

    protected override Task<TriggerSourceConfiguration> CreateConfigurationCore(
        Guid taskId,
        CreateFileEventsListenerTriggerRequestDto dto,
        IServerSpace serverSpace)
    {
        return Task.FromResult<TriggerSourceConfiguration>(FileEventsListenerTriggerDtoMapper.ToModel(taskId, dto));
    }

    protected override TriggerBaseDto ConvertToDtoCore(
        TriggerSegmentDto segments,
        FileSystemListenerConfiguration config,
        TriggerDataModel model)
    {
        return FileEventsListenerTriggerDtoMapper.ToDto(segments, config, model);
    }

    protected override Task<(TriggerSourceConfiguration Configuration, CreateTriggerRequestBaseDto Dto)> ApplyPatchCore(
        FileSystemListenerConfiguration config,
        string jsonPatch,
        ModelStateDictionary modelState,
        IServerSpace serverSpace)
    {
        // Order matters here. First the config is projected to an update DTO, then the JSON Patch
        // is applied to it with errors going into modelState, and last the config is rebuilt from
        // the original plus the patched DTO. Both the new config and the patched DTO are returned.
        var patchable = FileEventsListenerTriggerDtoMapper.ToUpdateRequestDto(config);
        var patchDocument = JsonHelper.Deserialize<JsonPatchDocument<UpdateFileEventsListenerTriggerRequestDto>>(jsonPatch);
        patchDocument.ApplyTo(patchable, modelState);

        var updated = FileEventsListenerTriggerDtoMapper.ToModel(config, patchable);
        return Task.FromResult<(TriggerSourceConfiguration, CreateTriggerRequestBaseDto)>((updated, patchable));
    }

    protected override CreateFileEventsListenerTriggerRequestDto DeserializeCore(string json)
    {
        var dto = JsonHelper.Deserialize<CreateFileEventsListenerTriggerRequestDto>(json);
        // Only Filter is defaulted, so even a null body yields a request whose Filter is non-null.
        if (dto is null)
        {
            dto = new CreateFileEventsListenerTriggerRequestDto
            {
                Filter = new FileEventsListenerFilterDto()
            };
        }
        return dto;
    }
}
