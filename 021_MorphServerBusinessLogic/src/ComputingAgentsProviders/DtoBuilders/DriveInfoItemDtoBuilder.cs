/*
 * Copies drive descriptions between the DriveInfoItem model and DriveInfoItemDto in both
 * directions over the same four fields, so a field added on one side must be added to both methods
 * to survive a round trip.
 */
using System;
using Morph.AgentContracts.RPCModels;
using Morph.Server.FSLogic.Models.DriveMapping;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

public static class DriveInfoItemDtoBuilder
{
    public static DriveInfoItemDto ToDto(DriveInfoItem model)
    {
        // A null model throws ArgumentNullException rather than mapping to a null DTO.
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        return new DriveInfoItemDto
        {
            IsReady = model.IsReady,
            Name = model.Name,
            VolumeLabel = model.VolumeLabel,
            Error = model.Error
        };
    }


    public static DriveInfoItem ToModel(DriveInfoItemDto dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        return new DriveInfoItem
        {
            IsReady = dto.IsReady,
            Name = dto.Name,
            VolumeLabel = dto.VolumeLabel,
            Error = dto.Error
        };
    }
}
