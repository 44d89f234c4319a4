/*
 * Converts scheduler triggers between request DTOs, response DTOs and SchedulerConfiguration
 * models, and hands schedule conversion to ScheduleDtoBuilder. Create and update share one rule: a
 * missing schedule becomes NoSchedule. Create mints a new composite id owned by the task, while
 * update keeps the original id. Both stamp a new document version.
 */
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

public static class SchedulerTriggerDtoMapper
{
    /// <summary>
    /// Unlike the SharePoint create path, the switch here is taken from the request rather than
    /// forced to disabled.
    /// </summary>
    public static TriggerSourceConfiguration ToModel(Guid taskId, CreateScheduleTriggerRequestDto requestDto)
    {
        if (requestDto is null) throw new ArgumentNullException(nameof(requestDto));
        // A null Schedule yields a NoSchedule model instead of an error.
        var schedule = requestDto.Schedule is not null
            ? ScheduleDtoBuilder.ToModel(requestDto.Schedule)
            : new NoSchedule();
        return new SchedulerConfiguration(
            CompositeTriggerSourceId.GenerateNew(
                TriggerOwner.NewJob(taskId)),
            TriggerSwitchDtoMapper.ToModel(requestDto.Switch),
            requestDto.Notes.SomeIfNotNullOrEmptyString(),
            schedule,
            DocumentVersion.GenerateNew()
        );
    }
    /// <summary>
    /// originalConfiguration is read only for its Id, so it is not checked to be a
    /// SchedulerConfiguration. A null original throws NullReferenceException at that read.
    /// </summary>
    public static TriggerSourceConfiguration ToModel(
        TriggerSourceConfiguration originalConfiguration,
        UpdateTriggerSchedulerRequestDto schedulerRequestDto)
    {
        if (schedulerRequestDto is null) throw new ArgumentNullException(nameof(schedulerRequestDto));
        var schedule = schedulerRequestDto.Schedule is not null
            ? ScheduleDtoBuilder.ToModel(schedulerRequestDto.Schedule)
            : new NoSchedule();
        return new SchedulerConfiguration(
            originalConfiguration.Id,
            TriggerSwitchDtoMapper.ToModel(schedulerRequestDto.Switch),
            schedulerRequestDto.Notes.SomeIfNotNullOrEmptyString(),
            schedule,
            DocumentVersion.GenerateNew()
        );
    }
    public static ScheduleTriggerDto ToDto(
        TriggerSegmentDto segments,
        SchedulerConfiguration configuration,
        TriggerDataModel triggerDataModel)
    {
        if (configuration is null) throw new ArgumentNullException(nameof(configuration));
        if (triggerDataModel is null) throw new ArgumentNullException(nameof(triggerDataModel));
        
        // Schedule is reused for the Filter segment: it is filled only when segments has the
        // Filter bit, so TriggerSegmentDto.None leaves Schedule null.
        var scheduler = new ScheduleTriggerDto
        {
            Switch = TriggerSwitchDtoMapper.ToDto(configuration.Switch),
            Schedule = (segments & TriggerSegmentDto.Filter) != TriggerSegmentDto.None ? ScheduleDtoBuilder.ToDto(configuration.Schedule) : null,
            Description = configuration.Description,
            Notes = configuration.Notes.AsNullableString(),
            TriggerId = configuration.Id.AsString(),
            Status = triggerDataModel.ToSchedulerStatusDto()
            
        };
        return scheduler;
    }
    
    /// <summary>
    /// Always fills Schedule, using ScheduleDtoBuilder.ToUpdateDto, so the result matches the shape
    /// the update ToModel expects.
    /// </summary>
    public static UpdateTriggerSchedulerRequestDto ToUpdateRequestDto(
        SchedulerConfiguration configuration)
    {
        if (configuration is null) throw new ArgumentNullException(nameof(configuration));
        return new UpdateTriggerSchedulerRequestDto
        {
            Switch = TriggerSwitchDtoMapper.ToDto(configuration.Switch),
            Notes = configuration.Notes.AsNullableString(),
            Schedule = ScheduleDtoBuilder.ToUpdateDto(configuration.Schedule),
         };
    }
}
