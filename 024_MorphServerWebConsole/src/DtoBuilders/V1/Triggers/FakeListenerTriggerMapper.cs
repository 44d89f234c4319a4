/*
 * Maps the FakeListener trigger kind between create and update request DTOs, the stored
 * FakeListenerConfiguration and response DTOs for BaseTriggerTypeMapper. Every conversion is a
 * synchronous static call on FakeListenerTriggerDtoMapper, so the overrides that must return tasks
 * wrap their results in completed tasks. A JSON Patch is applied to an update DTO rebuilt from the
 * stored configuration, and that DTO is then mapped back into a configuration.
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
    public class FakeListenerTriggerMapper :
        BaseTriggerTypeMapper<
            CreateFakeListenerTriggerRequestDto,
            UpdateFakeListenerTriggerRequestDto,
            FakeListenerConfiguration>
    {
        public override Type SupportedRequestType => typeof(CreateFakeListenerTriggerRequestDto);
        public override Type SupportedConfigurationType => typeof(FakeListenerConfiguration);
        public override TriggerTypeDto SupportedTriggerType => TriggerTypeDto.FakeListener;
        /// <summary>
        /// Marks this trigger as a listener-type notification source of kind FakeListener.
        /// </summary>
        public override NotificationSourceType GetNotificationSourceType() => NotificationSourceType.NewListener(ListenerType.FakeListener);
        protected override Task<TriggerSourceConfiguration> CreateConfigurationCore(Guid taskId, CreateFakeListenerTriggerRequestDto dto, IServerSpace serverSpace)
        {
            // The mapping finishes synchronously, so its result is wrapped in an already completed
            // task.
            return Task.FromResult(FakeListenerTriggerDtoMapper.ToModel(taskId, dto));
        }
        protected override TriggerBaseDto ConvertToDtoCore(TriggerSegmentDto segments, FakeListenerConfiguration config, TriggerDataModel model)
        {
            return FakeListenerTriggerDtoMapper.ToDto(segments, config, model);
        }
        protected override Task<(TriggerSourceConfiguration Configuration, CreateTriggerRequestBaseDto Dto)> ApplyPatchCore(FakeListenerConfiguration config, string jsonPatch, ModelStateDictionary modelState, IServerSpace serverSpace)
        {
            // Starting from the stored configuration keeps the current values of fields the patch
            // leaves alone.
            var updateDto = FakeListenerTriggerDtoMapper.ToUpdateRequestDto(config);
            var jsonPatchDoc = JsonHelper.Deserialize<JsonPatchDocument<UpdateFakeListenerTriggerRequestDto>>(jsonPatch);
            // Patch errors go into modelState rather than being thrown, and mapping continues
            // regardless.
            jsonPatchDoc.ApplyTo(updateDto, modelState);
            TriggerSourceConfiguration c = FakeListenerTriggerDtoMapper.ToModel(config, updateDto);
            // The patched DTO is cast to the base request type so that the tuple matches the
            // declared return type.
            return Task.FromResult((c, (CreateTriggerRequestBaseDto)updateDto));
        }
        protected override CreateFakeListenerTriggerRequestDto DeserializeCore(string json)
        {
            // When deserialization yields null, the fallback request has only an empty filter set.
            return JsonHelper.Deserialize<CreateFakeListenerTriggerRequestDto>(json) ?? new CreateFakeListenerTriggerRequestDto
            {
                Filter = new FakeListenerFilterDto()
            };
        }
    }
}
