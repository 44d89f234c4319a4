/*
 * Converts fake-listener trigger DTOs to and from the fake-listener configuration model. The
 * create and update paths build the same configuration, differing only in the id. Create generates
 * a new id owned by a job for the task, and update reuses the existing id. Both stamp a new
 * document version. The filter carries a single field, PreconditionString1, mapped through
 * FilterFieldDataDtoMapper in each direction.
 */
using Morph.FSContracts;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

public static class FakeListenerTriggerDtoMapper
{
    /// <summary>
    /// A null request throws before any id or version is generated.
    /// </summary>
    public static TriggerSourceConfiguration ToModel(Guid taskId, CreateFakeListenerTriggerRequestDto fakeListenerRequestDto)
    {
        if (fakeListenerRequestDto is null)
            throw new ArgumentNullException(nameof(fakeListenerRequestDto));

        return new FakeListenerConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(taskId)),
            TriggerSwitchDtoMapper.ToModel(fakeListenerRequestDto.Switch),
            OptionExt.SomeIfNotNullOrEmptyString(fakeListenerRequestDto.Notes),
            TaskTimeSpanDtoMapper.BuildTaskTimeSpan(fakeListenerRequestDto.DelayBeforeFiring),
            ToFilterModel(fakeListenerRequestDto.Filter),
            DocumentVersion.GenerateNew());
    }

    /// <summary>
    /// Only the id is taken from originalConfiguration. The delay, switch, notes and filter all
    /// come from the request, and a new DocumentVersion replaces the old one.
    /// </summary>
    public static TriggerSourceConfiguration ToModel(TriggerSourceConfiguration originalConfiguration,
        UpdateFakeListenerTriggerRequestDto fakeListenerRequestDto)
    {
        if (fakeListenerRequestDto is null)
            throw new ArgumentNullException(nameof(fakeListenerRequestDto));

        return new FakeListenerConfiguration(originalConfiguration.Id,
            TriggerSwitchDtoMapper.ToModel(fakeListenerRequestDto.Switch),
            OptionExt.SomeIfNotNullOrEmptyString(fakeListenerRequestDto.Notes),
            TaskTimeSpanDtoMapper.BuildTaskTimeSpan(fakeListenerRequestDto.DelayBeforeFiring),
            ToFilterModel(fakeListenerRequestDto.Filter),
            DocumentVersion.GenerateNew());
    }

    /// <summary>
    /// The filter is always included here, whereas ToDto includes it only on request. Notes that
    /// are absent become null.
    /// </summary>
    public static UpdateFakeListenerTriggerRequestDto ToUpdateRequestDto(FakeListenerConfiguration configuration)
    {
        if (configuration is null)
            throw new ArgumentNullException(nameof(configuration));

        return new UpdateFakeListenerTriggerRequestDto
        {
            DelayBeforeFiring = TaskTimeSpanDtoMapper.BuildTaskTimeSpanDto(configuration.DelayBeforeFiring),
            Filter = ToFilterDto(configuration.Filter),
            Switch = TriggerSwitchDtoMapper.ToDto(configuration.Switch),
            Notes = configuration.Notes.AsNullableString()
        };
    }

    /// <summary>
    /// The filter is required, so a request without one throws ArgumentNullException.
    /// </summary>
    private static FakeListenerFilter ToFilterModel(FakeListenerFilterDto filter)
    {
        if (filter is null)
            throw new ArgumentNullException(nameof(filter));

        return new FakeListenerFilter(FilterFieldDataDtoMapper.ToModel(filter.PreconditionString1));
    }

    /// <summary>
    /// Both the configuration and the trigger data are checked for null first. triggerDataModel is
    /// passed to the status mapper as is. Filter stays null unless segments has the Filter flag.
    /// </summary>
    public static FakeListenerTriggerDto ToDto(TriggerSegmentDto segments, FakeListenerConfiguration configuration, TriggerDataModel triggerDataModel)
    {
        if (configuration is null)
            throw new ArgumentNullException(nameof(configuration));

        if (triggerDataModel is null)
            throw new ArgumentNullException(nameof(triggerDataModel));

        return new FakeListenerTriggerDto
        {
            DelayBeforeFiring = TaskTimeSpanDtoMapper.BuildTaskTimeSpanDto(configuration.DelayBeforeFiring),
            Filter = segments.HasFlag(TriggerSegmentDto.Filter)
                ? ToFilterDto(configuration.Filter)
                : null,
            Switch = TriggerSwitchDtoMapper.ToDto(configuration.Switch),
            Description = configuration.Description,
            Notes = configuration.Notes.AsNullableString(),
            TriggerId = configuration.Id.AsString(),
            Status = TriggerStatusDtoMapper.ToListenerStatusDto(triggerDataModel)
        };
    }

    /// <summary>
    /// The single PreconditionString1 field is copied through FilterFieldDataDtoMapper.ToDto.
    /// </summary>
    private static FakeListenerFilterDto ToFilterDto(FakeListenerFilter configurationFilter)
    {
        return new FakeListenerFilterDto
        {
            PreconditionString1 = FilterFieldDataDtoMapper.ToDto(configurationFilter.PreconditionString1)
        };
    }
}
