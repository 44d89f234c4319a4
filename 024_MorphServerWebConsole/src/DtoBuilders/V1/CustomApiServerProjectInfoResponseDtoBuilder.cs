/*
 * Assembles project information for a custom API server endpoint. It lists the other endpoints
 * that share the same project, builds editor info from the project's signature verification
 * result, and adds information for each module. Both inputs are required; a null input throws
 * ArgumentNullException.
 */
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.Dto.V1.CustomApiServer.Project;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

public static class CustomApiServerProjectInfoResponseDtoBuilder
{
  public static CustomApiServerProjectInfoResponseDto ToDto(
    ApiServerEndpoint[] sameProjectEndpoints,
    MorphProjectModuleInfoCollection morphProjectModuleInfoCollection)
  {
    if (sameProjectEndpoints == null)
    {
      throw new ArgumentNullException(nameof (sameProjectEndpoints));
    }
    if (morphProjectModuleInfoCollection == null)
    {
      throw new ArgumentNullException(nameof (morphProjectModuleInfoCollection));
    }
    // Each sharing endpoint is reduced to its id as a string and its configured endpoint name. The
    // conversion of editor info and of modules is left to EditorInfoDtoBuilder and
    // ProjectModuleInfoDtoBuilder.
    return new CustomApiServerProjectInfoResponseDto()
    {
      ProjectSharing = sameProjectEndpoints.Select<ApiServerEndpoint, ApiEndpointRefDto>(x => new ApiEndpointRefDto(x.EndpointId.AsString(), x.Configuration.Definition.EndpointName)).ToArray<ApiEndpointRefDto>(),
      EditorInfo = EditorInfoDtoBuilder.ToDto(morphProjectModuleInfoCollection.ProjectSignatureVerificationResult),
      Modules = morphProjectModuleInfoCollection.Modules.Select<MorphProjectModuleInfo, ProjectModuleInfoDto>(new Func<MorphProjectModuleInfo, ProjectModuleInfoDto>(ProjectModuleInfoDtoBuilder.ToDto)).ToArray<ProjectModuleInfoDto>()
    };
  }
}
