/*
 * Maps a whole folder-comparison result by mapping each entry through FolderCompareItemDtoBuilder,
 * replacing missing entry lists with empty ones.
 */
using System;
using System.Linq;
using Morph.AgentContracts.RPCModels.Files;
using Morph.Server.BusinessLogic.Services;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

public static class FolderCompareResultDtoBuilder
{
    /// <summary>
    /// A null Values becomes an empty list, but a null dto itself throws NullReferenceException.
    /// </summary>
    public static FolderCompareResult ToModel(FolderCompareResultDto dto)
    {
        return new FolderCompareResult()
        {
            Values = dto.Values
                ?.Select(FolderCompareItemDtoBuilder.ToModel)
                .ToList() ?? new()
        };
    }

    /// <summary>
    /// Tolerates both a null model and null Values: ToDto(null) gives a DTO whose Values has length
    /// zero.
    /// </summary>
    public static FolderCompareResultDto ToDto(FolderCompareResult model)
    {
        return new FolderCompareResultDto()
        {
            Values = model?.Values
                       ?.Select(FolderCompareItemDtoBuilder.ToDto)
                       .ToArray() ?? Array.Empty<FolderCompareItemDto>()
        };
    }
}
