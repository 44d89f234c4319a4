/*
 * Maps file difference kinds between the service enum and the RPC enum using one shared table of
 * pairs. A dictionary is built from that table for each direction. A value missing from the table
 * makes either method throw a plain Exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.AgentContracts.RPCModels.Files;
using Morph.Server.BusinessLogic.Services;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders
{
    public static class DifferenceTypeDtoBuilder
    {
        /// <summary>
        /// Adding a pair here updates both directions; a duplicate on either side makes
        /// ToDictionary throw during type initialization.
        /// </summary>
        private static List<(DifferenceType, DifferenceTypeDto)> array = new List<(DifferenceType, DifferenceTypeDto)>()
        {
            (DifferenceType.FileAdded, DifferenceTypeDto.FileAdded),
            (DifferenceType.FileMissing, DifferenceTypeDto.FileMissing),
            (DifferenceType.FileModified, DifferenceTypeDto.FileModified),
            (DifferenceType.FileAccessError, DifferenceTypeDto.FileAccessError),
            (DifferenceType.FolderAccessError, DifferenceTypeDto.FolderAccessError)
        };

        /// <summary>
        /// Static field initializers run in textual order, so the table must stay declared above
        /// these two dictionaries or they would read null.
        /// </summary>
        private static Dictionary<DifferenceType, DifferenceTypeDto> dict1 = array.ToDictionary(x => x.Item1, x => x.Item2);
        private static Dictionary<DifferenceTypeDto, DifferenceType> dict2 = array.ToDictionary(x => x.Item2, x => x.Item1);

        public static DifferenceType ToModel(DifferenceTypeDto dto)
        {
            if (!dict2.TryGetValue(dto, out var differenceType))
            {
                throw new Exception("DifferenceTypeDto map failed");
            }

            return differenceType;
        }

        public static DifferenceTypeDto ToDto(DifferenceType model)
        {

            if (!dict1.TryGetValue(model, out var differenceType))
            {
                throw new Exception("DifferenceType map failed");
            }
            
            return differenceType;
        }
    }
}
