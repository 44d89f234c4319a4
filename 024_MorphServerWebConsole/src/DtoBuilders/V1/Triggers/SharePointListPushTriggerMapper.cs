/*
 * Maps SharePoint list push triggers between request DTOs and the stored
 * SharePointListGatewayPushConfiguration by overriding BaseTriggerTypeMapper hooks. Every
 * conversion is delegated to GatewaySharePointListPushTriggerDtoMapper. The type properties tie
 * the mapper to one request type, one configuration type and one trigger type. Work is
 * synchronous, and results are wrapped in completed tasks where the signature asks for a task.
 */
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.Dto.V1.Tasks.TaskTriggers.SharePointListPush;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.WebConsole.Helper;
namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

public class SharePointListPushTriggerMapper : BaseTriggerTypeMapper<
    CreateSharePointListPushTriggerDto,
    UpdateSharePointListPushTriggerDto,
    SharePointListGatewayPushConfiguration>
{
    public override Type SupportedRequestType => typeof(CreateSharePointListPushTriggerDto);
    public override Type SupportedConfigurationType => typeof(SharePointListGatewayPushConfiguration);
    public override TriggerTypeDto SupportedTriggerType => TriggerTypeDto.SharePointListPush;

    public override NotificationSourceType GetNotificationSourceType()
    {
        // This is a gateway push of the SharePoint list kind, a separate source from the plain
        // SharePoint push.
        return NotificationSourceType.NewGatewayPush(GatewayPushType.SharePointListPush);
    }

    protected override Task<TriggerSourceConfiguration> CreateConfigurationCore(
        Guid taskId,
        CreateSharePointListPushTriggerDto dto,
        IServerSpace serverSpace)
    {
        return Task.FromResult<TriggerSourceConfiguration>(GatewaySharePointListPushTriggerDtoMapper.ToModel(taskId, dto));
    }

    protected override TriggerBaseDto ConvertToDtoCore(
        TriggerSegmentDto segments,
        SharePointListGatewayPushConfiguration config,
        TriggerDataModel model)
    {
        return GatewaySharePointListPushTriggerDtoMapper.ToDto(segments, config, model);
    }

    protected override Task<(TriggerSourceConfiguration Configuration, CreateTriggerRequestBaseDto Dto)> ApplyPatchCore(
        SharePointListGatewayPushConfiguration config,
        string jsonPatch,
        ModelStateDictionary modelState,
        IServerSpace serverSpace)
    {
        // The stored config is turned into an update DTO, and the deserialized JSON Patch is
        // applied to it with failures recorded in modelState. ToModel then merges the patched DTO
        // back with the original config. The patched DTO is returned alongside the new config.
        var patchable = GatewaySharePointListPushTriggerDtoMapper.ToUpdateRequestDto(config);
        var patchDoc = JsonHelper.Deserialize<JsonPatchDocument<UpdateSharePointListPushTriggerDto>>(jsonPatch);
        patchDoc.ApplyTo(patchable, modelState);

        var updated = GatewaySharePointListPushTriggerDtoMapper.ToModel(config, patchable);
        return Task.FromResult<(TriggerSourceConfiguration, CreateTriggerRequestBaseDto)>((updated, patchable));
    }

    protected override CreateSharePointListPushTriggerDto DeserializeCore(string json)
    {
        // A null deserialization result falls back to an empty request with no defaults filled in.
        return JsonHelper.Deserialize<CreateSharePointListPushTriggerDto>(json) ?? new CreateSharePointListPushTriggerDto();
    }
}
