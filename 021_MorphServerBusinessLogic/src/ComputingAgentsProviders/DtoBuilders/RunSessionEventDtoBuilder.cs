/*
 * Translates run session events between two shapes: the agent RPC form and the server's
 * RunSessionEvent subtypes. The RPC form is an envelope with timestamp and computation id plus a
 * typed EventData payload. ToModel switches on the payload type and rebuilds the matching event.
 * ToDto fills the shared envelope first, then switches on the event subtype to attach the payload.
 * Warnings, altered parameters, start-failure reasons and final states are handed to their own
 * builders. Five event kinds cross in both directions, and any other kind makes either method
 * throw NotSupportedException.
 */
using Morph.AgentContracts.RPCModels.RunSessions;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

public static class RunSessionEventDtoBuilder
{
    public static RunSessionEvent ToModel(RunSessionEventDto dto)
    {
        if (dto == null) throw new ArgumentNullException(nameof(dto));

        // Dispatch is on the payload, not the envelope, so an envelope whose EventData is null or
        // of an unlisted type reaches the default branch.
        switch (dto.EventData)
        {
            case RunSessionEventDataDto.ActionCompleted actionFinishedEvent:
                return new RunSessionEvent.ActionCompleted(
                    timestamp: dto.Timestamp,
                    computationId: dto.ComputationId
                )
                {
                    Warnings = actionFinishedEvent
                        .Warnings
                        ?.Select(WarningDtoBuilder.ToModel)
                        ?.ToList()
                        ?? new(),
                };
            case RunSessionEventDataDto.Started actionStartedEvent:
                // The run session id is carried only by the Started payload and goes to the
                // constructor with the envelope fields, while file details and lists are set as
                // initializer properties.
                return new RunSessionEvent.Started(
                    timestamp: dto.Timestamp,
                    computationId: dto.ComputationId,
                    runSessionId: actionStartedEvent.RunSessionId
                )
                {
                    FilePath = actionStartedEvent.FilePath,
                    ModuleDisplayName = actionStartedEvent.ModuleDisplayName,
                    AlteredParameters = actionStartedEvent
                        .AlteredParameters
                        ?.Select(AssignedParameterDtoBuilder.ToModel)
                        ?.ToList()
                        ?? new(),
                    Warnings = actionStartedEvent
                        .Warnings
                        ?.Select(WarningDtoBuilder.ToModel)
                        ?.ToList()
                        ?? new(),
                    FileLastWriteTimeUtc = actionStartedEvent.FileLastWriteTimeUtc,
                };
            case RunSessionEventDataDto.StartFailed actionStartFailedEvent:
                return new RunSessionEvent.StartFailed(
                    timestamp: dto.Timestamp,
                    computationId: dto.ComputationId,
                    reason: StartFailedReasonDtoBuilder.ToModel(actionStartFailedEvent.Reason)
                );
            case RunSessionEventDataDto.StatusTextChanged changeStatusTextEvent:
                return new RunSessionEvent.StatusTextChanged(
                    timestamp: dto.Timestamp,
                    computationId: dto.ComputationId
                )
                {
                    StatusText = changeStatusTextEvent.StatusText,
                };
            case RunSessionEventDataDto.Finished actionRunFinishedEvent:
                // The final run session state is converted by its own builder; this event carries
                // nothing beyond it and the envelope.
                return new RunSessionEvent.Finished(
                    timestamp: dto.Timestamp,
                    computationId: dto.ComputationId,
                    state: RunSessionStateModelDtoBuilder.ToModel(
                        actionRunFinishedEvent.RunSessionState)
                );
            default:
                throw new NotSupportedException();
        }
    }

    public static RunSessionEventDto ToDto(RunSessionEvent runSessionEvent)
    {
        if (runSessionEvent == null) throw new ArgumentNullException(nameof(runSessionEvent));

        // Timestamp and computation id are copied before the switch because every supported event
        // shares them; the payload assigned below is the only part that differs by kind.
        var dto = new RunSessionEventDto()
        {
            ComputationId = runSessionEvent.ComputationId,
            Timestamp = runSessionEvent.Timestamp,
        };

        switch (runSessionEvent)
        {
            case RunSessionEvent.ActionCompleted actionFinished:
                {
                    dto.EventData = new RunSessionEventDataDto.ActionCompleted
                    {
                        Warnings = actionFinished
                            .Warnings
                            ?.Select(WarningDtoBuilder.ToDto)
                            ?.ToList()
                            ?? new(),
                    };

                    break;
                }
            case RunSessionEvent.Started actionStarted:
                {
                    // Null lists on the model become empty lists in the DTO, the same way ToModel
                    // treats them, so neither direction hands a null list onward.
                    dto.EventData = new RunSessionEventDataDto.Started
                    {
                        FilePath = actionStarted.FilePath,
                        ModuleDisplayName = actionStarted.ModuleDisplayName,
                        AlteredParameters = actionStarted
                            .AlteredParameters
                            ?.Select(AssignedParameterDtoBuilder.ToDto)
                            ?.ToList()
                            ?? new(),
                        Warnings = actionStarted
                            .Warnings
                            ?.Select(WarningDtoBuilder.ToDto)
                            ?.ToList()
                            ?? new(),
                        FileLastWriteTimeUtc = actionStarted.FileLastWriteTimeUtc,
                        RunSessionId = actionStarted.RunSessionId,
                    };
                    break;
                }
            case RunSessionEvent.StartFailed actionStartFailed:
                {
                    dto.EventData = new RunSessionEventDataDto.StartFailed
                    {
                        Reason = StartFailedReasonDtoBuilder.ToDto(actionStartFailed.Reason),
                    };
                    break;
                }
            case RunSessionEvent.Finished actionRunFinished:
                {
                    dto.EventData = new RunSessionEventDataDto.Finished
                    {
                        RunSessionState = RunSessionStateModelDtoBuilder.ToDto(
                            actionRunFinished.State
                        ),
                    };
                    break;
                }
            case RunSessionEvent.StatusTextChanged changeAction:
                {
                    dto.EventData = new RunSessionEventDataDto.StatusTextChanged
                    {
                        StatusText = changeAction.StatusText,
                    };
                    break;
                }
            // ActionStarted and ActionFailed have no payload mapping in this method, so they are
            // rejected explicitly with the same exception as unlisted subtypes.
            case RunSessionEvent.ActionStarted _:
            case RunSessionEvent.ActionFailed _:
                throw new NotSupportedException("not supported action to map");
            default:
                throw new NotSupportedException("not supported action to map");
        }

        // Execution reaches here only after one case has set EventData, since every other path
        // throws.
        return dto;
    }
}
