/*
 * Turns a space-feature state-change event into a JSON Patch addressed to one space. Build picks
 * the FeaturesState property that matches the event's feature type and replaces it with the
 * converted new state. ToDto then pairs that patch with the event's space name in a DocumentPatch.
 */
using Microsoft.AspNetCore.JsonPatch;
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.Dto.V1.Spaces;
using System;


namespace Morph.Server.WebConsole.DtoBuilders.V1.SpaceFeatures;

public static class SpaceConfigurationFeaturesStatePatchDtoBuilder
{
    /// <summary>
    /// Feature types not tested below, such as web pages or web files, fall through every branch,
    /// so the returned patch document has no operations.
    /// </summary>
    private static JsonPatchDocument<SpaceDto> Build<T>(
        FSLogic.Events.SpaceFeatureStateChangedData<T> data)
    {
        var patchItem = new JsonPatchDocument<SpaceDto>();

        if (data.featureType.IsApiServer)
        {
            patchItem.Replace(x
                => x.FeaturesState.ApiServer,
                SpaceFeatureStateDtoBuilder.ToDto(data.newState));
        }
        else if (data.featureType.IsDataCatalog)
        {
            patchItem.Replace(x
                => x.FeaturesState.Catalog,
                SpaceFeatureStateDtoBuilder.ToDto(data.newState));
        }
        else if (data.featureType.IsSpaceTasks)
        {
            patchItem.Replace(x
                => x.FeaturesState.Tasks,
                SpaceFeatureStateDtoBuilder.ToDto(data.newState));
        }
        else if (data.featureType.IsWebAutomation)
        {
            patchItem.Replace(x
                => x.FeaturesState.WebAutomation,
                SpaceFeatureStateDtoBuilder.ToDto(data.newState));
        }
        else if (data.featureType.IsSftpServer)
        {
            patchItem.Replace(x
                => x.FeaturesState.SftpServer,
                SpaceFeatureStateDtoBuilder.ToDto(data.newState));
        }

        return patchItem;
    }

    public static DocumentPatch ToDto<T>(
        FSLogic.Events.SpaceFeatureStateChangedData<T> changedData)
    {
        return new DocumentPatch(
            changedData.spaceName,
            Build(changedData));
    }
}
