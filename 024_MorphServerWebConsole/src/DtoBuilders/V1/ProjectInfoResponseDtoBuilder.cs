/*
 * Builds the project info response from the endpoints that share one project and from the
 * project's module collection. Each is copied into arrays of DTOs, and editor info and module
 * conversion are delegated to other builders.
 */
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.Dto.V1.CustomApiServer.Project;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using System;
using System.Linq;


namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class ProjectInfoResponseDtoBuilder
    {
        public static ProjectInfoResponseDto ToDto(
            ApiServerEndpoint[] sameProjectEndpoints, MorphProjectModuleInfoCollection morphProjectModuleInfoCollection)
        {
            // Both inputs are required and null throws ArgumentNullException. Empty endpoint or
            // module sequences yield empty arrays.
            if (sameProjectEndpoints is null)
                throw new ArgumentNullException(nameof(sameProjectEndpoints));
            if (morphProjectModuleInfoCollection is null)
                throw new ArgumentNullException(nameof(morphProjectModuleInfoCollection));


            return new ProjectInfoResponseDto
            {
                ProjectSharing = sameProjectEndpoints
                    .Select(x => new ApiEndpointRefDto(x.EndpointId.AsString(), x.Configuration.Definition.EndpointName))
                    .ToArray(),
                EditorInfo = EditorInfoDtoBuilder.ToDto(morphProjectModuleInfoCollection.ProjectSignatureVerificationResult),
                Modules = morphProjectModuleInfoCollection.Modules
                    .Select(ProjectModuleInfoDtoBuilder.ToDto)
                    .ToArray()
            };
        }
    }
}
