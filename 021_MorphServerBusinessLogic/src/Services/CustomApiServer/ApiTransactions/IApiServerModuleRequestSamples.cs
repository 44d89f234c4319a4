/*
 * Declares a store of sampled API transactions that can be pushed in and then read or purged by
 * endpoint id, result type and optional HTTP method.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;

public interface IApiServerModuleRequestSamples
{
    void Push(ApiServerTransaction request);
    ApiServerTransaction[] GetAllBy(ApiEndpointId apiEndpointId, ApiTransactionResultType resultType, FSharpOption<string> httpMethod);
    void Purge (ApiEndpointId apiEndpointId, ApiTransactionResultType resultType, FSharpOption<string> httpMethod);
    /// <summary>
    /// MassPurge filters by result type alone, with no endpoint or method given, and Delete clears
    /// one endpoint's samples.
    /// </summary>
    void MassPurge(ApiTransactionResultType resultType);
    void Delete(ApiEndpointId apiEndpointId);
}
