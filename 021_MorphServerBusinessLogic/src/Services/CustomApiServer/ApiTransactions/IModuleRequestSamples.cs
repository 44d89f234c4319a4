using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;


namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions
{
    /// <summary>
    /// Recent <see cref="ApiServerTransaction"/> samples for a custom-API-server module.
    /// </summary>
    /// <remarks>
    /// Used by the admin playground to surface representative requests/responses/errors.
    /// </remarks>
    public interface IModuleRequestSamples<TKey>
    {
        /// <summary>
        /// Records <paramref name="request"/>.
        /// </summary>
        void Push(ApiServerTransaction request);

        /// <summary>
        /// Returns all recorded samples for the given <paramref name="key"/>, filtered by result type and, when given, HTTP method.
        /// </summary>
        ApiServerTransaction[] GetAllBy(TKey key, ApiTransactionResultType resultType, FSharpOption<string> httpMethod);

        /// <summary>
        /// Clears the samples for the given <paramref name="key"/>/<paramref name="resultType"/>.
        /// </summary>
        void Purge(TKey key, ApiTransactionResultType resultType, FSharpOption<string> httpMethod);

        /// <summary>
        /// Clears every recorded sample for the given <paramref name="resultType"/> across all keys.
        /// </summary>
        void MassPurge(ApiTransactionResultType resultType);

        /// <summary>
        /// Removes all samples for the given <paramref name="key"/>.
        /// </summary>
        void Delete(TKey key);
    }
}
