/*
 * Maps the DbRowsAddedPoller trigger kind between request DTOs, the stored
 * DbRowsAddedPollerConfiguration and response DTOs by supplying the type-specific steps of
 * BaseTriggerTypeMapper. Creating and patching both end in
 * DbRowsAddedPollerTriggerDtoMapper.ToModel, which is asynchronous and receives a database trigger
 * utilities service built for the request's server space. Patching first turns the stored
 * configuration back into an update DTO, applies the JSON Patch to that DTO, then maps the result
 * back into a configuration.
 */
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Morph.Server.BusinessLogic.Services.Triggers.TriggerSpecific.DbRowsAddedTrigger;
using Morph.Server.Dto.V1.Tasks.RunTimeLimit;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.Dto.V1.Tasks.TaskTriggers.DbRowsAddedPoller;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers
{
    public class DbRowsAddedPollerTriggerMapper :
        BaseTriggerTypeMapper<
            CreateDbRowsAddedPollerTriggerRequestDto,
            UpdateDbRowsAddedPollerTriggerRequestDto,
            DbRowsAddedPollerConfiguration>
    {
        /// <summary>
        /// Kept for the mapper's lifetime; each create or patch call asks it for a new utilities
        /// service bound to that call's server space.
        /// </summary>
        private readonly IDbTriggerUtilitiesServiceFactory _dbTriggerUtilitiesServiceFactory;

        public DbRowsAddedPollerTriggerMapper(IDbTriggerUtilitiesServiceFactory dbTriggerUtilitiesServiceFactory)
        {
            _dbTriggerUtilitiesServiceFactory = dbTriggerUtilitiesServiceFactory;
        }

        public override Type SupportedRequestType => typeof(CreateDbRowsAddedPollerTriggerRequestDto);
        public override Type SupportedConfigurationType => typeof(DbRowsAddedPollerConfiguration);
        public override TriggerTypeDto SupportedTriggerType => TriggerTypeDto.DbRowsAddedPoller;
        /// <summary>
        /// Marks this trigger as a poller-type notification source, not a listener.
        /// </summary>
        public override NotificationSourceType GetNotificationSourceType() => NotificationSourceType.NewPoller(PollerType.DbRowsAddedPoller);
        protected override Task<TriggerSourceConfiguration> CreateConfigurationCore(Guid taskId, CreateDbRowsAddedPollerTriggerRequestDto dto, IServerSpace serverSpace)
        {
            // The task from ToModel is returned directly, so the caller awaits the mapping
            // together with any work done by the utilities service.
            return DbRowsAddedPollerTriggerDtoMapper.ToModel(taskId, dto, _dbTriggerUtilitiesServiceFactory.Create(serverSpace));
        }
        protected override TriggerBaseDto ConvertToDtoCore(TriggerSegmentDto segments, DbRowsAddedPollerConfiguration config, TriggerDataModel model)
        {
            return DbRowsAddedPollerTriggerDtoMapper.ToDto(segments, config, model);
        }
        protected override async Task<(TriggerSourceConfiguration Configuration, CreateTriggerRequestBaseDto Dto)> ApplyPatchCore(DbRowsAddedPollerConfiguration config, string jsonPatch, ModelStateDictionary modelState, IServerSpace serverSpace)
        {
            // Because patching starts from the current configuration, fields the patch does not
            // mention keep their stored values.
            var updateDto = DbRowsAddedPollerTriggerDtoMapper.ToUpdateRequestDto(config);
            var jsonPatchDoc = JsonHelper.Deserialize<JsonPatchDocument<UpdateDbRowsAddedPollerTriggerRequestDto>>(jsonPatch);
            // This overload records patch failures, such as an unknown path, in modelState instead
            // of throwing, and the mapping below still runs afterwards.
            jsonPatchDoc.ApplyTo(updateDto, modelState);
            // ToModel gets the existing configuration as well as the patched DTO, plus a utilities
            // service created for this server space.
            var c = await DbRowsAddedPollerTriggerDtoMapper.ToModel(config, updateDto, _dbTriggerUtilitiesServiceFactory.Create(serverSpace));
            return (c, updateDto);
        }
        protected override CreateDbRowsAddedPollerTriggerRequestDto DeserializeCore(string json)
        {
            // When deserialization yields null, a default request is used: an empty filter, a
            // polling interval of 5 seconds, condition kind None and the table name "TableName".
            return JsonHelper.Deserialize<CreateDbRowsAddedPollerTriggerRequestDto>(json) ?? new CreateDbRowsAddedPollerTriggerRequestDto
            {
                Filter = new DbRowsAddedPollerFilterDto(),
                PollingInterval = new TaskTimeSpanDto
                {
                    Measurement = TaskRunTimeLimitMeasurementDto.Seconds,
                    Value = 5,
                },
                Condition = new TriggerConditionDto
                {
                    Kind = TriggerConditionKindDto.None
                },
                TableName = "TableName",
            };
        }
    }
}
