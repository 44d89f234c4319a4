/*
 * Maps SharePoint push triggers between request DTOs and the stored
 * SharePointGatewayPushConfiguration by overriding BaseTriggerTypeMapper hooks. Field-level
 * conversion is left to GatewaySharePointPushTriggerDtoMapper. Its shape matches the other gateway
 * push mappers: a gateway push notification source, synchronous create and patch, and an empty
 * request when JSON reads as null.
 */
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.Dto.V1.Tasks.TaskTriggers.SharePointPush;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.WebConsole.Helper;
namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

public class SharePointPushTriggerMapper : BaseTriggerTypeMapper<
    CreateSharePointPushTriggerDto,
    UpdateSharePointPushTriggerDto,
    SharePointGatewayPushConfiguration>
{
    public override Type SupportedRequestType => typeof(CreateSharePointPushTriggerDto);
    public override Type SupportedConfigurationType => typeof(SharePointGatewayPushConfiguration);
    public override TriggerTypeDto SupportedTriggerType => TriggerTypeDto.SharePointPush;

    public override NotificationSourceType GetNotificationSourceType()
    {
        return NotificationSourceType.NewGatewayPush(GatewayPushType.SharePointPush);
    }

    protected override Task<TriggerSourceConfiguration> CreateConfigurationCore(
        Guid taskId,
        CreateSharePointPushTriggerDto dto,
        IServerSpace serverSpace)
    {
        // Task.FromResult is used because building the config needs no await. The explicit type
        // argument widens the result to the base TriggerSourceConfiguration that the signature
        // declares.
        return Task.FromResult<TriggerSourceConfiguration>(GatewaySharePointPushTriggerDtoMapper.ToModel(taskId, dto));
    }

    protected override TriggerBaseDto ConvertToDtoCore(
        TriggerSegmentDto segments,
        SharePointGatewayPushConfiguration config,
        TriggerDataModel model)
    {
        return GatewaySharePointPushTriggerDtoMapper.ToDto(segments, config, model);
    }

    protected override Task<(TriggerSourceConfiguration Configuration, CreateTriggerRequestBaseDto Dto)> ApplyPatchCore(
        SharePointGatewayPushConfiguration config,
        string jsonPatch,
        ModelStateDictionary modelState,
        IServerSpace serverSpace)
    {
        // ApplyTo must run before ToModel so the rebuilt config carries the patched values.
        // Operation errors go into modelState rather than being thrown.
        var patchable = GatewaySharePointPushTriggerDtoMapper.ToUpdateRequestDto(config);
        var patchDoc = JsonHelper.Deserialize<JsonPatchDocument<UpdateSharePointPushTriggerDto>>(jsonPatch);
        patchDoc.ApplyTo(patchable, modelState);

        var updated = GatewaySharePointPushTriggerDtoMapper.ToModel(config, patchable);
        // The patched update DTO fills the CreateTriggerRequestBaseDto half of the returned tuple.
        return Task.FromResult<(TriggerSourceConfiguration, CreateTriggerRequestBaseDto)>((updated, patchable));
    }

    protected override CreateSharePointPushTriggerDto DeserializeCore(string json)
    {
        // This never returns null, because a null result becomes a new empty request.
        return JsonHelper.Deserialize<CreateSharePointPushTriggerDto>(json) ?? new CreateSharePointPushTriggerDto();
    }
}
