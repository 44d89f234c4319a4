/*
 * Builds the response returned when an API credential is created, pairing the raw generated value
 * with the credential's list-item form built by ApiCredentialsItemDtoBuilder.
 */
using Morph.FSContracts;
using Morph.Server.Dto.V1.CustomApiServer.Credentials;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication;

namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;

public static class ApiCredentialCreateResponseDtoBuilder
{
  public static ApiCredentialCreateResponseDto ToDto(
    ApiServerCredential apiServerCredential,
    string rawValue)
  {
    return new ApiCredentialCreateResponseDto()
    {
      GeneratedValue = rawValue,
      Item = ApiCredentialsItemDtoBuilder.ToDto(apiServerCredential)
    };
  }
}
