/*
 * Maps email-received poller triggers between request DTOs and the stored
 * EmailReceivedPollerConfiguration by overriding BaseTriggerTypeMapper hooks. Each conversion is
 * handed to the static EmailReceivedPollerTriggerDtoMapper. Creation and patching do no
 * asynchronous work and return completed tasks. Unlike the push mappers, a null JSON read falls
 * back to a request with defaults filled in rather than a bare one.
 */
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.Dto.V1.Tasks.TaskTriggers.EmailReceivedPoller;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.WebConsole.Helper;
namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

public class EmailReceivedPollerTriggerMapper : BaseTriggerTypeMapper<
    CreateEmailReceivedPollerTriggerRequestDto,
    UpdateEmailReceivedPollerTriggerRequestDto,
    EmailReceivedPollerConfiguration>
{
    public override Type SupportedRequestType => typeof(CreateEmailReceivedPollerTriggerRequestDto);
    public override Type SupportedConfigurationType => typeof(EmailReceivedPollerConfiguration);
    public override TriggerTypeDto SupportedTriggerType => TriggerTypeDto.EmailReceivedPoller;

    public override NotificationSourceType GetNotificationSourceType()
    {
        // The notification source is a poller of the email-received kind.
        return NotificationSourceType.NewPoller(PollerType.EmailReceivedPoller);
    }

    protected override Task<TriggerSourceConfiguration> CreateConfigurationCore(
        Guid taskId,
        CreateEmailReceivedPollerTriggerRequestDto dto,
        IServerSpace serverSpace)
    {
        var config = EmailReceivedPollerTriggerDtoMapper.ToModel(taskId, dto);
        return Task.FromResult<TriggerSourceConfiguration>(config);
    }

    protected override TriggerBaseDto ConvertToDtoCore(
        TriggerSegmentDto segments,
        EmailReceivedPollerConfiguration config,
        TriggerDataModel model)
    {
        return EmailReceivedPollerTriggerDtoMapper.ToDto(segments, config, model);
    }

    protected override  Task<(TriggerSourceConfiguration Configuration, CreateTriggerRequestBaseDto Dto)> ApplyPatchCore(
        EmailReceivedPollerConfiguration config,
        string jsonPatch,
        ModelStateDictionary modelState,
        IServerSpace serverSpace)
    {
        // Patching goes through the update DTO. The stored config is projected into it, the JSON
        // Patch operations are applied there, and only then is the config rebuilt with
        // ToModel(config, patchable). Rebuilding before the patch would carry the unpatched
        // values.
        var patchable = EmailReceivedPollerTriggerDtoMapper.ToUpdateRequestDto(config);
        
        var patchDoc = JsonHelper.Deserialize<JsonPatchDocument<UpdateEmailReceivedPollerTriggerRequestDto>>(jsonPatch);
        // With a ModelStateDictionary, ApplyTo reports failed operations through modelState
        // instead of throwing an exception.
        patchDoc.ApplyTo(patchable, modelState);

        var updated = EmailReceivedPollerTriggerDtoMapper.ToModel(config, patchable);
        return Task.FromResult<(TriggerSourceConfiguration, CreateTriggerRequestBaseDto)>((updated, patchable));
    }

    protected override CreateEmailReceivedPollerTriggerRequestDto DeserializeCore(string json)
    {
        var dto = JsonHelper.Deserialize<CreateEmailReceivedPollerTriggerRequestDto>(json);
        // When the body deserializes to null, a default request is built with a five-minute
        // polling interval and an empty filter. Later code then gets non-null PollingInterval and
        // Filter values.
        if (dto is null)
        {
            dto = new CreateEmailReceivedPollerTriggerRequestDto
            {
                PollingInterval = new Morph.Server.Dto.V1.Tasks.RunTimeLimit.TaskTimeSpanDto
                {
                    Measurement = Morph.Server.Dto.V1.Tasks.RunTimeLimit.TaskRunTimeLimitMeasurementDto.Minutes,
                    Value = 5
                },
                Filter = new EmailReceivedPollerFilterDto()
            };
        }
        return dto;
    }
}
