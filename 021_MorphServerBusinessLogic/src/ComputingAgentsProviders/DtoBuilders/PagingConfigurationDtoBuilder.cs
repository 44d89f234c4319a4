using Morph.Server.BusinessLogic.Model;
using Dto = Morph.AgentContracts.RPCModels.PagingConfigurationDto;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

public static class PagingConfigurationDtoBuilder
{
    /// <summary>
    /// Limit and Skip are copied unchanged; no range checks are made on them here.
    /// </summary>
    public static Dto ToDto(PagingConfiguration pagingConfiguration)
    {
        if (pagingConfiguration == null)
        {
            throw new ArgumentNullException(nameof(pagingConfiguration));
        }

        return new Dto()
        {
            Limit = pagingConfiguration.Limit,
            Skip = pagingConfiguration.Skip,
        };
    }
    
    public static PagingConfiguration ToModel(Dto dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }
        
        return new PagingConfiguration(dto.Limit, dto.Skip);
    }
}
