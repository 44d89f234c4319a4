/*
 * Assembles a custom API server module's environment DTO from four parts: its settings, its
 * feature state, the spaces sharing its base folder and the allowed HTTP methods. Each part comes
 * from its own builder, and the results go positionally into the ApiEnvironmentDto constructor.
 */
using System;
using System.Linq;
using Morph.Server.Dto.V1.CustomApiServer.Environments;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Platform;
using Morph.Server.WebConsole.DtoBuilders.V1.SpaceFeatures;

namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;

public static class ApiEnvironmentDtoBuilder
{
  public static ApiEnvironmentDto ToDto(
    ApiServerModule serverModule,
    HttpMethodAllowanceCollection httpMethodAllowanceCollection)
  {
    // Both inputs are checked first, so a null fails before any sub-builder runs.
    if (serverModule == null)
      throw new ArgumentNullException(nameof (serverModule));
    if (httpMethodAllowanceCollection == null)
      throw new ArgumentNullException(nameof (httpMethodAllowanceCollection));
    var settingsDto = ApiEnvironmentSettingsDtoBuilder.ToDto(serverModule.Environment.Settings);
    var spaceFeatureStateDto = SpaceFeatureStateDtoBuilder.ToDto<object>(serverModule.State);
    // Each space name sharing the same base folder becomes one BaseFolderSharingDto, kept in
    // source order.
    BaseFolderSharingDto[] baseFolderShares = serverModule.CrossLinks.SameBaseFolder.Select<string, BaseFolderSharingDto>(spaceName => new BaseFolderSharingDto(spaceName)).ToArray<BaseFolderSharingDto>();
    var httpMethodAllowanceDto = HttpMethodAllowanceCollectionDtoBuilder.ToDto(httpMethodAllowanceCollection);
    return new ApiEnvironmentDto(settingsDto, baseFolderShares, spaceFeatureStateDto, httpMethodAllowanceDto);
  }
}
