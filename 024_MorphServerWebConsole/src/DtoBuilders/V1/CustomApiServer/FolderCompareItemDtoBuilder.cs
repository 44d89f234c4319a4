/*
 * Translates folder comparison items into DTOs. The business DifferenceType is mapped to its DTO
 * enum through a fixed table of five pairs, which is held in a static dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.Dto.V1.CustomApiServer.Project;

namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;

public static class FolderCompareItemDtoBuilder
{
    private static readonly IEnumerable<(DifferenceType, DifferenceTypeDto)> array = new List<(DifferenceType, DifferenceTypeDto)>
    {
        (DifferenceType.MutualVersions, DifferenceTypeDto.MutualVersions),
        (DifferenceType.OlderVersion, DifferenceTypeDto.OlderVersion),
        (DifferenceType.NewerVersion, DifferenceTypeDto.NewerVersion),
        (DifferenceType.AbsentLocal, DifferenceTypeDto.AbsentLocal),
        (DifferenceType.AbsentRemote, DifferenceTypeDto.AbsentRemote),
    };
                                                  
    /// <summary>
    /// This field must stay declared after array. Static fields are initialised in text order, so
    /// swapping the two would hand a null sequence to ToDictionary. A repeated key in array would
    /// throw when the type first loads.
    /// </summary>
    private static readonly IDictionary<DifferenceType, DifferenceTypeDto> dict1 = array.ToDictionary(x => x.Item1, x => x.Item2);

    private static DifferenceTypeDto ToDto(DifferenceType model)
    {
        // A DifferenceType value that is missing from the table throws instead of falling back to
        // some DTO value.
        if (!dict1.TryGetValue(model, out var returnItem))
        {
            throw new Exception("DifferenceType map failed");
        }

        return returnItem;
    }

    public static FolderCompareItemDto ToDto(FolderCompareItem item)
    {
        if (item == null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        return new FolderCompareItemDto(item.RelativePath, ToDto(item.DifferenceType));
    }
}
