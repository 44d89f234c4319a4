/*
 * Builds the credentials list DTO by converting each credential, in input order, with
 * ApiCredentialsItemDtoBuilder.ToDto. An empty array gives empty Values, and a null array makes
 * Select throw ArgumentNullException.
 */
using System.Linq;
using Morph.Server.Dto.V1.CustomApiServer.Credentials;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication;

namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer
{
    public static class ApiServerCredentialsListDtoBuilder
    {
        public static ApiServerCredentialsListDto ToDto(ApiServerCredential[] credentials)
        {
            return new ApiServerCredentialsListDto
            {
                Values = credentials.Select(ApiCredentialsItemDtoBuilder.ToDto).ToArray()
            };
        }
    }
}
