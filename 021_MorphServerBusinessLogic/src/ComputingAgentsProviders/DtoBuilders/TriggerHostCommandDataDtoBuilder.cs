using System;
using Morph.AgentContracts.RPCModels.Triggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

/// <summary>
/// Provides builder methods to transform to external trigger host data data DTOs (<see cref="TriggerHostCommandDataDto"/>).
/// and internal trigger host data data models (<see cref="TriggerHostCommandData"/>)
/// </summary>
public static class TriggerHostCommandDataDtoBuilder
{
    /// <summary>
    /// Converts internal trigger host command to <see cref="TriggerHostCommandDataDto"/>
    /// </summary>
    /// <param name="triggerHostCommandData">The model to transform</param>
    /// <returns>Transformed model</returns>
    /// <exception cref="ArgumentNullException">Thrown when <param name="triggerHostCommandData"/> is null</exception>
    public static TriggerHostCommandDataDto ToDto(TriggerHostCommandData triggerHostCommandData)
    {
        if (triggerHostCommandData == null)
        {
            throw new ArgumentNullException(nameof(triggerHostCommandData));
        }

        return new TriggerHostCommandDataDto()
        {
            Command = TriggerHostCommandDtoBuilder.ToDto(triggerHostCommandData.Command),
            CommandId = triggerHostCommandData.CommandId.AsString()
        };
    }
    
    /// <summary>
    /// Converts external trigger host command data DTO to <see cref="TriggerHostCommandData"/>
    /// </summary>
    /// <param name="triggerHostCommandDataDto">The model to transform</param>
    /// <returns>Transformed model</returns>
    /// <exception cref="ArgumentNullException">Thrown when <param name="triggerHostCommandDataDto"/> is null</exception>
    public static TriggerHostCommandData ToModel(TriggerHostCommandDataDto triggerHostCommandDataDto)
    {
        if (triggerHostCommandDataDto == null)
        {
            throw new ArgumentNullException(nameof(triggerHostCommandDataDto));
        }

        // Parsing the id comes before the command is converted, so an id that cannot be parsed
        // fails whatever FromString does with it first.
        return new TriggerHostCommandData(TriggerCommandId.FromString(triggerHostCommandDataDto.CommandId),
            TriggerHostCommandDtoBuilder.ToModel(triggerHostCommandDataDto.Command));
    }
}
