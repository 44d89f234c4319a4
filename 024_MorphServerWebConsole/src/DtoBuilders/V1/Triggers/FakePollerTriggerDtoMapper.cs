/*
 * Converts fake-poller trigger configurations between the server's model types and the web API's
 * DTOs, in both directions. ToDto builds a read view and includes the filter only when the
 * caller's segment flags ask for it. ToUpdateRequestDto builds an editable request in which the
 * filter is always present. The two ToModel overloads build a new FakePollerConfiguration from a
 * create or an update request and differ only in where the trigger id comes from. Both go through
 * ToFilterModel, so a request without a filter fails with ArgumentNullException, and nested fields
 * are handed to the shared time-span, switch, connector and filter-field mappers.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.Dto.V1.Tasks;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using System;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

public static class FakePollerTriggerDtoMapper
{
    /// <summary>
    /// Filter is left null unless the Filter segment flag is set, so ToFilterDto is skipped
    /// entirely for lighter responses. Status wraps the trigger data in an F# Some, so the status
    /// mapper always receives present data from this path.
    /// </summary>
    public static FakePollerTriggerDto ToDto(TriggerSegmentDto segments, FakePollerConfiguration configuration, TriggerDataModel triggerDataModel)
    {
        var fakePollerDto = new FakePollerTriggerDto
        {
            PollingInterval = TaskTimeSpanDtoMapper.BuildTaskTimeSpanDto(configuration.PollingInterval),
            Filter = segments.HasFlag(TriggerSegmentDto.Filter) ? ToFilterDto(configuration.Filter) : null,
            Switch = TriggerSwitchDtoMapper.ToDto(configuration.Switch),
            Connector = TriggerConnectorDtoMapper.ToDto(configuration.ConnectorName),
            Description = configuration.Description,
            Notes = configuration.Notes.AsNullableString(),
            TriggerId = configuration.Id.AsString(),
            Status = TriggerStatusDtoMapper.ToListenerStatusDto(FSharpOption<TriggerDataModel>.Some(triggerDataModel))
        };

        return fakePollerDto;
    }


    /// <summary>
    /// Throws instead of returning null, so a configuration that has no filter cannot be mapped by
    /// the callers that always ask for one, such as ToUpdateRequestDto.
    /// </summary>
    private static FakePollerFilterDto ToFilterDto(FakePollerFilter configurationFilter)
    {
        if (configurationFilter == null)
            throw new ArgumentNullException(nameof(configurationFilter));



        return new FakePollerFilterDto
        {
            PreconditionString1 = FilterFieldDataDtoMapper.ToDto(configurationFilter.PreconditionString1)
        };
    }

    /// <summary>
    /// A fresh composite id is generated with the task as its job owner, so mapping the same
    /// request twice yields two distinct triggers. Null or empty notes become None.
    /// </summary>
    public static TriggerSourceConfiguration ToModel(Guid taskId, CreateFakePollerTriggerRequestDto fakePollerRequestDto)
    {
        if (fakePollerRequestDto == null)
            throw new ArgumentNullException(nameof(fakePollerRequestDto));



        return new FakePollerConfiguration(id: CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(taskId)),
                                           @switch: TriggerSwitchDtoMapper.ToModel(fakePollerRequestDto.Switch),
                                           notes: fakePollerRequestDto.Notes.SomeIfNotNullOrEmptyString(),
                                           pollingInterval: TaskTimeSpanDtoMapper.BuildTaskTimeSpan(fakePollerRequestDto.PollingInterval),
                                           connectorName: ConnectorName.FromString(fakePollerRequestDto.ConnectorName),
                                           filter: ToFilterModel(fakePollerRequestDto.Filter),
                                           documentVersion: DocumentVersion.GenerateNew());
    }

    /// <summary>
    /// The id is taken from the original configuration, but every other field comes from the
    /// request and is not merged with the original. A new document version is generated on each
    /// update.
    /// </summary>
    public static TriggerSourceConfiguration ToModel(TriggerSourceConfiguration originalConfiguration, UpdateFakePollerTriggerRequestDto fakePollerRequestDto)
    {
        if (fakePollerRequestDto == null)
            throw new ArgumentNullException(nameof(fakePollerRequestDto));



        return new FakePollerConfiguration(id: originalConfiguration.Id,
                                           @switch: TriggerSwitchDtoMapper.ToModel(fakePollerRequestDto.Switch),
                                           notes: fakePollerRequestDto.Notes.SomeIfNotNullOrEmptyString(),
                                           pollingInterval: TaskTimeSpanDtoMapper.BuildTaskTimeSpan(fakePollerRequestDto.PollingInterval),
                                           connectorName: ConnectorName.FromString(fakePollerRequestDto.ConnectorName),
                                           filter: ToFilterModel(fakePollerRequestDto.Filter),
                                           documentVersion: DocumentVersion.GenerateNew());
    }

    private static FakePollerFilter ToFilterModel(FakePollerFilterDto filter)
    {
        if (filter == null)
            throw new ArgumentNullException(nameof(filter));

        return new FakePollerFilter(FilterFieldDataDtoMapper.ToModel(filter.PreconditionString1));
    }

    /// <summary>
    /// ConnectorName is optional in the model: OptionMap turns a present name into its string, and
    /// AsNullableString turns None into null. Description, TriggerId and Status are not part of
    /// this request.
    /// </summary>
    public static UpdateFakePollerTriggerRequestDto ToUpdateRequestDto(FakePollerConfiguration configuration)
    {
        if (configuration == null)
            throw new ArgumentNullException(nameof(configuration));

        return new UpdateFakePollerTriggerRequestDto()
        {
            ConnectorName = configuration.ConnectorName.OptionMap(x => x.AsString()).AsNullableString(),
            PollingInterval = TaskTimeSpanDtoMapper.BuildTaskTimeSpanDto(configuration.PollingInterval),
            Filter = ToFilterDto(configuration.Filter),
            Switch = TriggerSwitchDtoMapper.ToDto(configuration.Switch),
            Notes = configuration.Notes.AsNullableString()
        };
    }
}
