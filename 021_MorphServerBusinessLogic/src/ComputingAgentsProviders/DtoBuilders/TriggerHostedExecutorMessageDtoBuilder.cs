/*
 * Converts hosted executor messages between model and dto in both directions, covering seven
 * cases. Cancelling, Executing and Executed carry an execution id, and Executed also carries a
 * result converted by TriggerExecutionResultDtoBuilder. Failure carries an error text,
 * ConfigurationChanged a document version, and Ready and Destroyed carry nothing. Ids and versions
 * are written with AsString and read back with FromString. An unrecognised case throws
 * NotSupportedException.
 */
namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

using System;
using Morph.AgentContracts.RPCModels.Triggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;

/// <summary>
/// The class responsible for building dtos out of model and vice versa for the HostedExecutorMessage type.
/// </summary>
public static class TriggerHostedExecutorMessageDtoBuilder
{
    /// <summary>
    /// Constructs a model out of HostedExecutorMessageDto.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="dto"/> is null and cannot be converted into a model.</exception>
    /// <exception cref="NotSupportedException">Unsupported <paramref name="dto"/> type.</exception>
    public static HostedExecutorMessage ToModel(this HostedExecutorMessageDto dto)
    {
        if (dto == null) throw new ArgumentNullException(nameof(dto));

        // Fieldless dto cases map to the shared static model values, and the others to New factory
        // calls. The discard arm catches any other dto subtype.
        return dto switch
        {
            HostedExecutorMessageDto.Cancelling v => HostedExecutorMessage.NewCancelling(TriggerExecutionId.FromString(v.ExecutionId)),
            HostedExecutorMessageDto.Destroyed => HostedExecutorMessage.Destroyed,
            HostedExecutorMessageDto.Executing v => HostedExecutorMessage.NewExecuting(TriggerExecutionId.FromString(v.ExecutionId)),
            HostedExecutorMessageDto.Executed v => HostedExecutorMessage.NewExecuted(TriggerExecutionId.FromString(v.ExecutionId), TriggerExecutionResultDtoBuilder.ToModel(v.ExecutionResult)),
            HostedExecutorMessageDto.Failure v => HostedExecutorMessage.NewFailure(v.ErrorMessage),
            HostedExecutorMessageDto.ConfigurationChanged v => HostedExecutorMessage.NewConfigurationChanged(DocumentVersion.FromString(v.DocumentVersion)),
            HostedExecutorMessageDto.Ready => HostedExecutorMessage.Ready,
            _ => throw new NotSupportedException(),
        };
    }

    /// <summary>
    /// Constructs a dto out of HostedExecutorMessage model.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="hostedExecutorMessage"/> is null and cannot be converted into a dto.</exception>
    /// <exception cref="NotSupportedException">Unsupported model type.</exception>
    public static HostedExecutorMessageDto ToDto(this HostedExecutorMessage hostedExecutorMessage)
    {
        if (hostedExecutorMessage == null) throw new ArgumentNullException(nameof(hostedExecutorMessage));

        // Only the data-carrying cases are matched by type here. A match returns at once; anything
        // else falls out of the switch to the flag checks below.
        switch (hostedExecutorMessage)
        {
            case HostedExecutorMessage.Cancelling v:
                return new HostedExecutorMessageDto.Cancelling
                {
                    ExecutionId = v.executionId.AsString()
                };

            case HostedExecutorMessage.Executed vv:
                return new HostedExecutorMessageDto.Executed
                {
                    ExecutionId = vv.executionId.AsString(),
                    ExecutionResult = TriggerExecutionResultDtoBuilder.ToDto(vv.executionResult)
                };

            case HostedExecutorMessage.Executing vv:
                return new HostedExecutorMessageDto.Executing
                {
                    ExecutionId = vv.executionId.AsString()
                };

            // The failure text is the only field of this case and is passed over as is.
            case HostedExecutorMessage.Failure vv:
                return new HostedExecutorMessageDto.Failure
                {
                    ErrorMessage = vv.failureMessage
                };

            case HostedExecutorMessage.ConfigurationChanged vv:
                return new HostedExecutorMessageDto.ConfigurationChanged
                {
                    DocumentVersion = vv.documentVersion.AsString()
                };
        }

        // Ready and Destroyed carry no data, so they are recognised through their Is flags rather
        // than by type.
        if (hostedExecutorMessage.IsReady) return new HostedExecutorMessageDto.Ready();
        if (hostedExecutorMessage.IsDestroyed) return new HostedExecutorMessageDto.Destroyed();

        // Reached by any case that neither the type switch above nor these flags match.
        throw new NotSupportedException();
    }
}
