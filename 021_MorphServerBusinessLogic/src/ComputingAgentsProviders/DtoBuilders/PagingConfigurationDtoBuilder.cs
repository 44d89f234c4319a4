/*
 * Copies Limit and Skip between PagingConfiguration and its RPC DTO without validating either
 * value; a null argument in either direction throws ArgumentNullException.
 */
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

using Dto = Morph.AgentContracts.RPCModels.PagingConfigurationDto;

public static class PagingConfigurationDtoBuilder
{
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
        
        // The constructor takes the limit first, then the skip.
        return new PagingConfiguration(dto.Limit, dto.Skip);
    }
}
