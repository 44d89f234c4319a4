/*
 * Scheduler plug-in for the generic trigger mapping: it declares the request DTO, configuration
 * type and trigger type it handles, and delegates the conversions to SchedulerTriggerDtoMapper. A
 * patch is applied by rebuilding an update request from the stored configuration, applying the
 * client's JSON Patch to that request, and mapping the result back onto the configuration.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.WebConsole.Helper;
using System;
using System.Threading.Tasks;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

public class SchedulerTriggerMapper : BaseTriggerTypeMapper<
    CreateScheduleTriggerRequestDto,
    UpdateTriggerSchedulerRequestDto,
    SchedulerConfiguration>
{
    public override Type SupportedRequestType => typeof(CreateScheduleTriggerRequestDto);
    public override Type SupportedConfigurationType => typeof(SchedulerConfiguration);
    public override TriggerTypeDto
            SupportedTriggerType => TriggerTypeDto.Scheduler;

    public override NotificationSourceType GetNotificationSourceType()
        => NotificationSourceType.Scheduler;

    protected override Task<TriggerSourceConfiguration> CreateConfigurationCore(
        Guid taskId, CreateScheduleTriggerRequestDto dto, IServerSpace serverSpace)
    {
        return Task.FromResult<TriggerSourceConfiguration>(
            SchedulerTriggerDtoMapper.ToModel(taskId, dto));
    }

    protected override TriggerBaseDto ConvertToDtoCore(
        TriggerSegmentDto segments,
        SchedulerConfiguration config, TriggerDataModel model)
    {
        return SchedulerTriggerDtoMapper.ToDto(segments, config, model);
    }

    protected override Task<(TriggerSourceConfiguration Configuration,
        CreateTriggerRequestBaseDto Dto)> ApplyPatchCore(
            SchedulerConfiguration config,
            string jsonPatch,
            Microsoft.AspNetCore.Mvc.ModelBinding.ModelStateDictionary modelState,
            IServerSpace serverSpace)
    {
        // The stored configuration is turned into an update DTO first, so the patch operations
        // apply to current values and any field the patch does not touch keeps its existing value.
        var updateRequest = SchedulerTriggerDtoMapper.ToUpdateRequestDto(config);

        var patch = JsonHelper.Deserialize<Microsoft.AspNetCore.JsonPatch.JsonPatchDocument<UpdateTriggerSchedulerRequestDto>>(jsonPatch);
        // Patch errors are recorded in modelState rather than thrown, and the updated
        // configuration is built either way, so the caller has to inspect modelState afterwards.
        patch.ApplyTo(updateRequest, modelState);

        var updatedConfig = SchedulerTriggerDtoMapper.ToModel(config, updateRequest);

        // The patched request is returned together with the new configuration, so the caller gets
        // both the model and the DTO it came from.
        return Task.FromResult<(TriggerSourceConfiguration config, CreateTriggerRequestBaseDto dto)>((updatedConfig, updateRequest));
    }

    protected override CreateScheduleTriggerRequestDto DeserializeCore(string json)
    {
        var dto = JsonHelper.Deserialize<CreateScheduleTriggerRequestDto>(json);

        // When deserialization yields null, a request with NoSchedule is returned in place of a
        // null DTO.
        if (dto == null)
        {
            dto = new CreateScheduleTriggerRequestDto();
            dto.Schedule = ScheduleDtoBuilder.ToUpdateDto(new Scheduler.NoSchedule());
        }

        return dto;
    }
}
