/*
 * Maps Dropbox push triggers between the API's create and update request DTOs and the stored
 * DropboxGatewayPushConfiguration by overriding the hooks of BaseTriggerTypeMapper. The static
 * GatewayDropboxPushTriggerDtoMapper does every field conversion. This class only fixes the types,
 * the notification source and how JSON is read. No hook awaits anything, so results that need an
 * async signature are wrapped in completed tasks.
 */
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.Dto.V1.Tasks.TaskTriggers.DropboxPush;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.WebConsole.Helper;
namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

public class DropboxPushTriggerMapper : BaseTriggerTypeMapper<
    CreateDropboxPushTriggerDto,
    UpdateDropboxPushTriggerDto,
    DropboxGatewayPushConfiguration>
{
    /// <summary>
    /// These three values name the request type, configuration type and trigger type this mapper
    /// answers for, matching its generic arguments.
    /// </summary>
    public override Type SupportedRequestType => typeof(CreateDropboxPushTriggerDto);
    public override Type SupportedConfigurationType => typeof(DropboxGatewayPushConfiguration);
    public override TriggerTypeDto SupportedTriggerType => TriggerTypeDto.DropboxPush;

    public override NotificationSourceType GetNotificationSourceType()
    {
        // Dropbox triggers are gateway pushes, not pollers or listeners.
        return NotificationSourceType.NewGatewayPush(GatewayPushType.DropboxPush);
    }

    protected override Task<TriggerSourceConfiguration> CreateConfigurationCore(
        Guid taskId,
        CreateDropboxPushTriggerDto dto,
        IServerSpace serverSpace)
    {
        return Task.FromResult<TriggerSourceConfiguration>(GatewayDropboxPushTriggerDtoMapper.ToModel(taskId, dto));
    }

    protected override TriggerBaseDto ConvertToDtoCore(
        TriggerSegmentDto segments,
        DropboxGatewayPushConfiguration config,
        TriggerDataModel model)
    {
        return GatewayDropboxPushTriggerDtoMapper.ToDto(segments, config, model);
    }

    protected override Task<(TriggerSourceConfiguration Configuration, CreateTriggerRequestBaseDto Dto)> ApplyPatchCore(
        DropboxGatewayPushConfiguration config,
        string jsonPatch,
        ModelStateDictionary modelState,
        IServerSpace serverSpace)
    {
        // The patch is applied to an update DTO projected from the stored config, not to the
        // config itself. ToModel then rebuilds the config from the original plus the patched DTO,
        // so it must run after ApplyTo.
        var patchable = GatewayDropboxPushTriggerDtoMapper.ToUpdateRequestDto(config);
        var patchDoc = JsonHelper.Deserialize<JsonPatchDocument<UpdateDropboxPushTriggerDto>>(jsonPatch);
        patchDoc.ApplyTo(patchable, modelState);

        var updated = GatewayDropboxPushTriggerDtoMapper.ToModel(config, patchable);
        return Task.FromResult<(TriggerSourceConfiguration, CreateTriggerRequestBaseDto)>((updated, patchable));
    }

    protected override CreateDropboxPushTriggerDto DeserializeCore(string json)
    {
        // A null deserialization result becomes an empty request, so this never returns null.
        return JsonHelper.Deserialize<CreateDropboxPushTriggerDto>(json) ?? new CreateDropboxPushTriggerDto();
    }
}
