/*
 * Declares a registry that records a transaction under an API server module and returns that
 * module's sample store.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;

public interface IApiServerRequestSamplesRegistryService
{
    void Register(ApiServerTransaction transaction, ApiServerModule apiServerModule);
    /// <summary>
    /// The F# option return means a module may have no sample store.
    /// </summary>
    FSharpOption<IApiServerModuleRequestSamples> TryGetFor(ApiServerModule apiServerModule);
}
