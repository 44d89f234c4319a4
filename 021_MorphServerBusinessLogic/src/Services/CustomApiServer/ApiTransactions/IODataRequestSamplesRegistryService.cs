using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions
{
    /// <summary>
    /// Holds the per-module <see cref="IODataModuleRequestSamples"/> registry, so the admin
    /// playground UI can read request samples by module.
    /// </summary>
    public interface IODataRequestSamplesRegistryService
    {
        /// <summary>
        /// Records <paramref name="transaction"/> in the sample set of <paramref name="apiServerModule"/>.
        /// </summary>
        void Register(ApiServerTransaction transaction, ApiServerModule apiServerModule);

        /// <summary>
        /// Looks up the recorded sample set for the given API server module, if any.
        /// </summary>
        FSharpOption<IODataModuleRequestSamples> TryGetFor(ApiServerModule apiServerModule);
    }
}
