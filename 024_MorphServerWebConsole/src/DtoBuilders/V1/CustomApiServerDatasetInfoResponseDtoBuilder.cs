using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.Dto.V1.CustomApiServer.Project;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

/// <summary>
/// Builds <see cref="CustomApiServerDatasetInfoResponseDto"/> from <see cref="ODataFileMetadata"/> (dataset file
/// metadata) and shared OData endpoint definitions.
/// </summary>
public static class CustomApiServerDatasetInfoResponseDtoBuilder
{
    /// <summary>
    /// Maps dataset file metadata and shared endpoint list to the Dto shape. Uses
    /// <see cref="DatasetFileInfoDtoBuilder"/> for the file info.
    /// </summary>
    public static CustomApiServerDatasetInfoResponseDto ToDto(
        ODataFileMetadata meta,
        ODataServerEndpoint[] sharedEndpoints)
    {
        // Only the endpoint list is checked here; a null meta is passed on and gives a null
        // FileInfo.
        ArgumentNullException.ThrowIfNull(sharedEndpoints);

        return new CustomApiServerDatasetInfoResponseDto
        {
            DatasetSharing = sharedEndpoints
                .Select(x => new ApiEndpointRefDto(
                    x.EndpointId.AsString(),
                    x.Configuration.Definition.EndpointName))
                .ToArray(),
            FileInfo = DatasetFileInfoDtoBuilder.ToDto(meta)
        };
    }
}
