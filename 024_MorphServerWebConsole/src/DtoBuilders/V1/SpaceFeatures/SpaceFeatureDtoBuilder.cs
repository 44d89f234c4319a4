/*
 * Maps the wire-level space feature type enum onto the domain SpaceFeatureType, one case per
 * value.
 */
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.FSLogic;
using System;

namespace Morph.Server.WebConsole.DtoBuilders.V1.SpaceFeatures;
public static class SpaceFeatureDtoBuilder
{
    public static SpaceFeatureType ToModel(SpaceFeatureTypeDto featureTypeDto)
    {
        switch (featureTypeDto)
        {
            case SpaceFeatureTypeDto.DataCatalog:
                return SpaceFeatureType.DataCatalog;
            case SpaceFeatureTypeDto.ApiServer:
                return SpaceFeatureType.ApiServer;
            case SpaceFeatureTypeDto.WebPages:
                return SpaceFeatureType.WebPages;
            case SpaceFeatureTypeDto.SpaceTasks:
                return SpaceFeatureType.SpaceTasks;
            case SpaceFeatureTypeDto.WebFiles:
                return SpaceFeatureType.WebFiles;
            case SpaceFeatureTypeDto.SftpServer:
                return SpaceFeatureType.SftpServer;
            case SpaceFeatureTypeDto.WebAutomation:
                return SpaceFeatureType.WebAutomation;
            // A value with no case, such as an integer cast to the enum that names no member,
            // throws instead of falling back to a default feature.
            default:
                throw new NotSupportedException();
        };
    }

}
