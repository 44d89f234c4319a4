/*
 * Converts locations to and from MorhpLocationDto in text form only. Any Location is sent as a
 * TextLocation DTO carrying its Description, and any DTO comes back as a TextLocation. A null
 * value maps to null in both directions.
 */
using Morph.AgentContracts.RPCModels;
using Morph.CSContracts.Locations;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders
{
    public static class LocationDtoBuilder
    {
        public static Location? ToModel(MorhpLocationDto? dto)
        {
            if (dto == null)
                return null;
            return new TextLocation(dto.Description);
        }

        public static MorhpLocationDto? ToDto(Location? location)
        {
            if (location == null)
                return null;
            return new MorhpLocationDto.TextLocation()
            {
                Description = location.Description,
            };
        }
    }
}
