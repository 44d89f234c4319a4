/*
 * Declares a generator that returns new raw credential data on each call.
 */
namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiServerCredentials;

public interface IApiServerCredentialDataGenerator
{
    ApiServerCredentialRawData GenerateNew();
}
