/*
 * Maps the FakePoller trigger kind between create and update request DTOs, the stored
 * FakePollerConfiguration and response DTOs for BaseTriggerTypeMapper. Each conversion is a
 * synchronous static call on FakePollerTriggerDtoMapper, so the overrides that must return tasks
 * wrap their results in completed tasks. A patch is applied to an update DTO rebuilt from the
 * stored configuration and then mapped back into a configuration.
 */
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers
{
    public class FakePollerTriggerMapper :
        BaseTriggerTypeMapper<
            CreateFakePollerTriggerRequestDto,
            UpdateFakePollerTriggerRequestDto,
            FakePollerConfiguration>
    {
        public override Type SupportedRequestType => typeof(CreateFakePollerTriggerRequestDto);
        public override Type SupportedConfigurationType => typeof(FakePollerConfiguration);
        public override TriggerTypeDto SupportedTriggerType => TriggerTypeDto.FakePoller;
        /// <summary>
        /// Marks this trigger as a poller-type notification source of kind FakePoller.
        /// </summary>
        public override NotificationSourceType GetNotificationSourceType() => NotificationSourceType.NewPoller(PollerType.FakePoller);
        protected override Task<TriggerSourceConfiguration> CreateConfigurationCore(Guid taskId, CreateFakePollerTriggerRequestDto dto, IServerSpace serverSpace)
        {
            // The mapping finishes synchronously, so its result is wrapped in an already completed
            // task.
            return Task.FromResult(FakePollerTriggerDtoMapper.ToModel(taskId, dto));
        }
        protected override TriggerBaseDto ConvertToDtoCore(TriggerSegmentDto segments, FakePollerConfiguration config, TriggerDataModel model)
        {
            return FakePollerTriggerDtoMapper.ToDto(segments, config, model);
        }
        protected override Task<(TriggerSourceConfiguration Configuration, CreateTriggerRequestBaseDto Dto)> ApplyPatchCore(FakePollerConfiguration config, string jsonPatch, ModelStateDictionary modelState, IServerSpace serverSpace)
        {
            // Rebuilding the DTO from the current configuration means unpatched fields keep their
            // stored values.
            var updateDto = FakePollerTriggerDtoMapper.ToUpdateRequestDto(config);
            var jsonPatchDoc = JsonHelper.Deserialize<JsonPatchDocument<UpdateFakePollerTriggerRequestDto>>(jsonPatch);
            // Failed patch operations are recorded in modelState instead of throwing, and the
            // mapping still runs.
            jsonPatchDoc.ApplyTo(updateDto, modelState);
            TriggerSourceConfiguration c = FakePollerTriggerDtoMapper.ToModel(config, updateDto);
            // The cast to the base request type makes the tuple match the declared return type.
            return Task.FromResult((c, (CreateTriggerRequestBaseDto)updateDto));
        }
        protected override CreateFakePollerTriggerRequestDto DeserializeCore(string json)
        {
            // When deserialization yields null, a request with only an empty filter is returned.
            return JsonHelper.Deserialize<CreateFakePollerTriggerRequestDto>(json) ?? new CreateFakePollerTriggerRequestDto()
            {
                Filter = new FakePollerFilterDto()
            };
        }
    }
}
