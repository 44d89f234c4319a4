/*
 * Converts computation DTOs received from the server into the client's computation models, and
 * builds the request DTO used to start a catalog entity. MapComputationItem maps scalar fields
 * directly and routes the state, event source, statuses, warnings and parameters through the
 * private AsFreewayModel overloads. MapComputationState handles the state union and passes success
 * states on to the data union overload. Unrecognised type strings become Unknown models instead of
 * exceptions, but malformed timestamps still throw from DateTime.Parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Computations;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Mappers;

internal static class ComputationMapper
{
    public static ComputationItem MapComputationItem(ComputationItemDto itemDto)
    {
        // A null item is rejected here, and MapActiveComputations relies on this, so one null
        // entry in its list fails the whole mapping.
        if (itemDto == null)
        {
            throw new ArgumentNullException(nameof(itemDto));
        }
        // For a SignalRComputationItemDto, the start time comes from its own StartTimestamp
        // converted to local time; for any other DTO the cast gives null, so the string
        // StartTimestamp is parsed instead and throws if it is null or unreadable. Null statuses,
        // warnings or parameters stay null rather than becoming empty arrays.
        var model = new ComputationItem
        {
            Icon = itemDto.Icon,
            State = MapComputationState(itemDto.State),
            ComputationId = itemDto.ComputationId,
            ReplacedComputationId = itemDto.ReplacedComputationId,
            DisplayName = itemDto.DisplayName,
            SpaceName = itemDto.SpaceName,
            EventSource = AsFreewayModel(itemDto.EventSource),
            StartTimestamp = (itemDto as SignalRComputationItemDto)?.StartTimestamp.ToLocalTime()
                             ?? DateTime.Parse(itemDto.StartTimestamp),
            StatusText = itemDto.StatusText,
            TotalWarnings = itemDto.TotalWarnings,
            Statuses = itemDto.Statuses?.Select(z => AsFreewayModel(z)).ToArray(),
            Warnings = itemDto.Warnings?.Select(z => AsFreewayModel(z)).ToArray(),
            Parameters = itemDto.Parameters?.Select(z => AsFreewayModel(z)).ToArray()
        };
        return model;
    }

    private static ComputationItemEventSource AsFreewayModel(EventSourceDto eventSourceDto)
    {
        // A null event source, or an unrecognised source type, falls through to UnknownEventSource
        // rather than failing, keeping whatever type and detail were sent. The server names the sources without the
        // "EventSource" ending (023 EventSourceTypeSectionSerializer: "RegularTask", "Catalog" ...); both are read.
        switch (eventSourceDto?.SourceType)
        {
            // nameof yields the class name, for example "FileEventSource", so renaming one of
            // these classes changes the string it accepts; each class name is paired with its
            // short form.
            case nameof(FileEventSource):
            case "File":
                return new FileEventSource { FilePath = eventSourceDto.SourceDetail };
            case nameof(FolderEventSource):
            case "Folder":
                return new FolderEventSource { FolderPath = eventSourceDto.SourceDetail };
            case nameof(RegularTaskEventSource):
            case "RegularTask":
                // ToGuid turns a blank or unparsable detail into the default Guid instead of
                // throwing.
                return new RegularTaskEventSource { TaskId = ToGuid(eventSourceDto.SourceDetail) };
            case nameof(CatalogEventSource):
            case "Catalog":
                // Only catalog sources read ItemType, and it is parsed by
                // CatalogDtoMapper.ParseResultType.
                return new CatalogEventSource { CatalogItemId = ToGuid(eventSourceDto.SourceDetail), CatalogItemResultType = CatalogDtoMapper.ParseResultType(eventSourceDto.ItemType) };
            case nameof(ProjectFileEventSource):
            case "ProjectFile":
                return new ProjectFileEventSource { ProjectPath = eventSourceDto.SourceDetail };
            case nameof(ConnectorEventSource):
            case "Connector":
                return new ConnectorEventSource { ConnectorName = eventSourceDto.SourceDetail };
            case nameof(RepositoryEventSource):
            case "Repository":
                return new RepositoryEventSource { RepositoryPath = eventSourceDto.SourceDetail };
            case nameof(SystemEventSource):
            case "System":
                // System sources carry no detail, so SourceDetail is ignored.
                return new SystemEventSource();
            default:
                // The null-conditional reads matter here because a null DTO also lands in this
                // branch, giving an UnknownEventSource with both fields null.
                return new UnknownEventSource { SourceType = eventSourceDto?.SourceType, SourceDetail = eventSourceDto?.SourceDetail };
        }
    }

    private static ComputationStatus AsFreewayModel(StatusCollectionItemDto statusDto)
    {
        // Unlike a warning timestamp, a status timestamp is parsed unconditionally, so a missing
        // or invalid value throws.
        return new ComputationStatus { Message = statusDto.Message, Timestamp = DateTime.Parse(statusDto.Timestamp) };
    }

    private static ComputationWarning AsFreewayModel(WarningsCollectionItemDto warningDto)
    {
        // A blank or whitespace timestamp gives default(DateTime) instead of a parse error.
        return new ComputationWarning
        {
            Message = warningDto.Message,
            Location = warningDto.Location,
            Timestamp = !string.IsNullOrWhiteSpace(warningDto.Timestamp) ? DateTime.Parse(warningDto.Timestamp) : default
        };
    }

    private static KeyValuePair<string, string> AsFreewayModel(TaskSerializedParameterDto parameterDto)
    {
        // Parameters become plain name/value pairs; duplicate names are kept because the result is
        // an array, not a dictionary.
        return new KeyValuePair<string, string>(parameterDto.Name, parameterDto.Value);
    }

    public static ComputationStateBase MapComputationState(ComputationStateDto stateDto)
    {
        // A missing state maps to UnknownComputationState with no journal entry id, so callers get
        // a non-null state.
        if (stateDto == null)
        {
            return new UnknownComputationState();
        }
        // The server's ComputationStateDtoBuilder names the states in lower camel case ("finished") and the success
        // data types Dataset, Scalar and Nothing; both spellings are read.
        switch (stateDto.Type)
        {
            case "StartingState":
            case "starting":
                return new StartingComputationState();
            case "QuarantiningState":
            case "quarantining":
                return new QuarantiningComputationState();
            case "TransferringUploadsState":
            case "transferringUploads":
                return new TransferringUploadsComputationState();
            case "RunningState":
            case "running":
                return new RunningComputationState();
            case "StoppingState":
            case "stopping":
                return new StoppingComputationState();
            case "FinishedState":
            case "finished":
                // Data may be absent, in which case FinishTimestamp and ResultObtainingToken are
                // left null.
                return new FinishedComputationState { FinishTimestamp = stateDto.Data?.FinishTimestamp?.AsOptionalUtc(), ResultObtainingToken = stateDto.Data?.ResultObtainingToken };
            case "SuccessState":
            case "success":
                // A success carries its concrete kind in Data.DataType, so the decision is passed
                // on; a success with null Data becomes UnknownComputationState.
                return AsFreewayModel(stateDto.Data);
            case "CancelledState":
            case "canceled":
                return new CancelledComputationState { FinishTimestamp = stateDto.Data?.FinishTimestamp?.AsOptionalUtc(), JournalEntryId = stateDto.Data?.JournalEntryId };
            case "FailedState":
            case "failed":
                // Missing error data yields an empty Errors array rather than null, unlike the
                // list fields of ComputationItem.
                return new FailedComputationState { FinishTimestamp = stateDto.Data?.FinishTimestamp?.AsOptionalUtc(), JournalEntryId = stateDto.Data?.JournalEntryId, Errors = stateDto.Data?.Errors?.Select(z => AsFreewayModel(z)).ToArray() ?? Array.Empty<ComputationErrorInfo>() };
            default:
                // An unrecognised type still keeps the journal entry id from Data when one is
                // present.
                return new UnknownComputationState { JournalEntryId = stateDto?.Data?.JournalEntryId };
        }
    }

    private static ComputationStateBase AsFreewayModel(ComputationStateDataUnionDto dataUnionDto)
    {
        // Each data type is accepted in both the long "...Success" form and the short server form.
        switch (dataUnionDto?.DataType)
        {
            case "EmptySuccess":
            case "Nothing":
                return new EmptySuccessComputationState
                {
                    FinishTimestamp = dataUnionDto.FinishTimestamp?.AsOptionalUtc(),
                    JournalEntryId = dataUnionDto.JournalEntryId
                };
            case "DatasetSuccess":
            case "Dataset":
                // For datasets, Value holds the result id, and missing row or column counts become
                // 0; for scalars, the same Value field holds the scalar value itself.
                return new DatasetSuccessComputationState
                {
                    FinishTimestamp = dataUnionDto.FinishTimestamp?.AsOptionalUtc(),
                    JournalEntryId = dataUnionDto.JournalEntryId,
                    ResultId = dataUnionDto.Value,
                    RowCount = dataUnionDto.RowCount.GetValueOrDefault(),
                    ColumnCount = dataUnionDto.ColumnCount.GetValueOrDefault()
                };
            case "ScalarSuccess":
            case "Scalar":
                return new ScalarSuccessComputationState
                {
                    FinishTimestamp = dataUnionDto.FinishTimestamp?.AsOptionalUtc(),
                    JournalEntryId = dataUnionDto.JournalEntryId,
                    Value = dataUnionDto.Value,
                    TrackingID = dataUnionDto.TrackingId,
                    TrackingType = dataUnionDto.TrackingItemType
                };
            default:
                return new UnknownComputationState { JournalEntryId = dataUnionDto?.JournalEntryId };
        }
    }

    private static ComputationErrorInfo AsFreewayModel(WorkflowResultErrorInfoDto errorInfoDto)
    {
        return new ComputationErrorInfo { Description = errorInfoDto.Description, Location = errorInfoDto.Location };
    }

    public static ComputationItem[] MapActiveComputations(ActiveComputationsResponseDto responseDto)
    {
        // A null response or null Values gives an empty array; each item goes through
        // MapComputationItem.
        return responseDto?.Values?.Select(MapComputationItem).ToArray() ?? Array.Empty<ComputationItem>();
    }

    public static CatalogEntityStartRequestDto BuildCatalogStartRequest(Guid catalogEntityId, ComputationStartOptions startOptions)
    {
        // Null Parameters produce an empty list, so the request never carries a null parameter
        // list. With no QueryOverride, QueryXml is null; otherwise it is the saved query converted
        // to text.
        var request = new CatalogEntityStartRequestDto
        {
            ComputationToReplace = startOptions.ComputationToReplaceId,
            CatalogCommandId = startOptions.CatalogCommandId,
            CatalogEntityId = catalogEntityId,
            CatalogParameters = startOptions.Parameters?.Select(z => new TaskSerializedParameterDto { Name = z.Key, Value = z.Value }).ToList() ?? new List<TaskSerializedParameterDto>(),
            QueryXml = startOptions.QueryOverride?.Save("DefaultFormatting")?.ToString(),
            CausalityId = startOptions.CausalityId,
            UploadContextId = startOptions.UploadContextId,
            InputDatasetTicket = startOptions.InputDatasetTicket,
        };
        return request;
    }

    private static Guid ToGuid(string guidStr)
    {
        // Null, empty or whitespace input returns before parsing.
        if (string.IsNullOrWhiteSpace(guidStr))
        {
            return default;
        }

        // Any parse failure, for example on "abc", is swallowed and also yields the default Guid,
        // so callers cannot tell a bad id from a missing one.
        try
        {
            return Guid.Parse(guidStr);
        }
        catch (Exception)
        {
            return default;
        }
    }
}
