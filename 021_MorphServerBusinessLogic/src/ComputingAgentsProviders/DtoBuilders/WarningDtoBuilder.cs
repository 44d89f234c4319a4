/*
 * Converts warnings between the Warning model and MorphWarningDto. The message is carried over and
 * the location is converted by LocationDtoBuilder.
 */
namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

using System;
using Morph.AgentContracts.RPCModels;
using Morph.CSContracts.Errors;

/// <summary>
/// Extension methods for creating model / dto classes.
/// </summary>
public static class WarningDtoBuilder
{
    /// <summary>
    /// Both directions throw ArgumentNullException on null input. The location is passed to
    /// LocationDtoBuilder without a null check.
    /// </summary>
    public static Warning ToModel(MorphWarningDto dto)
    {
        if (dto == null)
            throw new ArgumentNullException(nameof(dto));
        
        return new Warning(
            dto.Message,
            LocationDtoBuilder.ToModel(dto.Location)
        );
    }

    public static MorphWarningDto ToDto(Warning warning)
    {
        if (warning == null) throw new ArgumentNullException(nameof(warning));

        return new MorphWarningDto
        {
            Message = warning.Message,
            Location = LocationDtoBuilder.ToDto(warning.Location)
        };
    }
}
