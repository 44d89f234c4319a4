/*
 * Maps one folder-comparison entry between model and DTO, passing the relative path through and
 * translating the difference kind with DifferenceTypeDtoBuilder in each direction; neither method
 * checks for null.
 */
using Morph.AgentContracts.RPCModels.Files;
using Morph.Server.BusinessLogic.Services;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

public static class FolderCompareItemDtoBuilder
{
    public static FolderCompareItem ToModel(FolderCompareItemDto dto)
    {
        return new FolderCompareItem(dto.RelativePath, DifferenceTypeDtoBuilder.ToModel(dto.DifferenceType));
    }

    public static FolderCompareItemDto ToDto(FolderCompareItem model)
    {
        return new FolderCompareItemDto(model.RelativePath, DifferenceTypeDtoBuilder.ToDto(model.DifferenceType));
    }
}
