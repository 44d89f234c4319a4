/*
 * Converts trigger execution results between the internal model and the RPC DTO, as extension
 * methods on each side. Three outcomes map case by case: no changes, changes detected with an
 * optional notification message, and execution failed with an exception. Exceptions are converted
 * by ExceptionDtoBuilder. Either direction throws NotImplementedException for a value that matches
 * none of the three cases.
 */
using Morph.AgentContracts.RPCModels.Triggers;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models.Triggers;
using System;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

/// <summary>
/// Provides builder for transforming between <see cref="Morph.AgentContracts.RPCModels.Triggers.TriggerExecutionResultDto"/> and <see cref="Morph.Server.FSLogic.Models.Triggers.TriggerExecutionResult"/>
/// </summary>
public static class TriggerExecutionResultDtoBuilder
{
    /// <summary>
    /// Transforms <see cref="Morph.Server.FSLogic.Models.Triggers.TriggerExecutionResult"/> to <see cref="Morph.AgentContracts.RPCModels.Triggers.TriggerExecutionResultDto"/>
    /// </summary>
    /// <param name="model">The model to transform</param>
    /// <returns>The transformed model</returns>
    /// <exception cref="ArgumentNullException">Thrown when the model is null</exception>
    public static TriggerExecutionResultDto ToDto(this TriggerExecutionResult model)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        // Cases are tried in order. The no-changes case is recognised by its IsNoChangesDetected
        // flag rather than by a type pattern.
        switch (model)
        {
            case {IsNoChangesDetected:true}:
            {
                return new TriggerExecutionResultDto.NoChangesDetected();
            }

            case TriggerExecutionResult.ChangesDetected changesDetected:
            {
                // The model holds the message as an optional value. DefaultValue(null) supplies
                // null as the fallback, so the DTO field is null when no message is present.
                return new TriggerExecutionResultDto.ChangesDetected
                {
                    NotificationMessageRaw = changesDetected.notificationMessageRaw.DefaultValue(null)
                };
            }

            case TriggerExecutionResult.ExecutionFailed executionFailed:
            {
                return new TriggerExecutionResultDto.ExecutionFailed()
                {
                    Exception = ExceptionDtoBuilder.ToDto(executionFailed.ex),
                };   
            }
                
        }
        
        // Reached only when the model is none of the three recognised outcomes.
        throw new NotImplementedException();
    }
    
    /// <summary>
    /// Transforms <see cref="Morph.AgentContracts.RPCModels.Triggers.TriggerExecutionResultDto"/> to <see cref="Morph.Server.FSLogic.Models.Triggers.TriggerExecutionResult"/>
    /// </summary>
    /// <param name="dto">The model to transform</param>
    /// <returns>The transformed model</returns>
    /// <exception cref="ArgumentNullException">Thrown when the DTO is null</exception>
    public static TriggerExecutionResult ToModel(this TriggerExecutionResultDto dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        switch (dto)
        {
            // No-changes maps to the model's shared NoChangesDetected value instead of a newly
            // built one.
            case TriggerExecutionResultDto.NoChangesDetected: return TriggerExecutionResult.NoChangesDetected;
            case TriggerExecutionResultDto.ChangesDetected changesDetected:
            {
                // SomeIfNotNull turns a null NotificationMessageRaw back into an empty optional
                // value, so a missing message survives the trip from model to DTO and back.
                return TriggerExecutionResult.NewChangesDetected(changesDetected.NotificationMessageRaw.SomeIfNotNull());
            }
            case TriggerExecutionResultDto.ExecutionFailed executionFailed:
            {
                // The exception DTO is rebuilt into a model exception by ExceptionDtoBuilder
                // before it is wrapped.
                return TriggerExecutionResult.NewExecutionFailed(ExceptionDtoBuilder.ToModel(executionFailed.Exception));
            }
        }
        
        // Reached for any DTO subtype other than the three handled above.
        throw new NotImplementedException();
    }
}
