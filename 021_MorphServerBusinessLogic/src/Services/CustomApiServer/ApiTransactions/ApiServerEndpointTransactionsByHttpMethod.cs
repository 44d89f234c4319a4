/*
 * Groups one endpoint's sampled transactions by HTTP method, compared case-insensitively. Each
 * method owns a store that splits transactions further by result type. Push creates a method's
 * store the first time that method is seen. Reads and purges target one method when the option is
 * Some, or every method when it is None. Purging empties buffers but never removes a method's
 * entry.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions
{
    public class ApiServerEndpointTransactionsByHttpMethod
    {
        /// <summary>
        /// The case-insensitive comparer makes "get" and "GET" share one store.
        /// </summary>
        private ConcurrentDictionary<string, ApiServerEndpointTransactionsByResultType> _collection
            = new ConcurrentDictionary<string, ApiServerEndpointTransactionsByResultType>(StringComparer.InvariantCultureIgnoreCase);

        public void Push(ApiServerTransaction request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            // The identity update function returns the stored instance, so AddOrUpdate acts as
            // get-or-add and the push goes to the shared store. Under contention the add factory
            // may run more than once, but only one instance is kept.
            _collection
                .AddOrUpdate(
                    key: request.ApiTransactionRequest.httpMethod,
                    addValueFactory: a => new ApiServerEndpointTransactionsByResultType(),
                    updateValueFactory: (state, resultRequest) => resultRequest)
                .Push(request);
        }

        public ApiServerTransaction[] GetAllBy(ApiTransactionResultType resultType, FSharpOption<string> httpMethod)
        {
            if (httpMethod.IsSome())
            {
                if (_collection.TryGetValue(httpMethod.Value, out ApiServerEndpointTransactionsByResultType result))
                {
                    return result.GetAllBy(resultType);
                }
                else
                {
                    // An unseen method gives an empty array, never null.
                    return new ApiServerTransaction[0];
                }
            }

            // Concatenates every method's results in dictionary enumeration order, not in time
            // order.
            return _collection
                .SelectMany(x => x.Value.GetAllBy(resultType))
                .ToArray();
        }

        /// <summary>
        /// Same effect as Purge with a method given, but it takes a plain string.
        /// </summary>
        public void PurgeByVerb(string httpMethod, ApiTransactionResultType state)
        {
            if (_collection.TryGetValue(httpMethod, out ApiServerEndpointTransactionsByResultType result))
            {
                result.PurgeBy(state);
            }
        }

        public void Purge(ApiTransactionResultType resultType, FSharpOption<string> httpMethod)
        {
            if (httpMethod.IsSome())
            {
                if (_collection.TryGetValue(httpMethod.Value, out ApiServerEndpointTransactionsByResultType result))
                {
                    result.PurgeBy(resultType);
                }
            }
            else
            {
                // Enumerating a ConcurrentDictionary is allowed while other threads add entries,
                // but entries added during the loop may be skipped.
                foreach (var item in _collection)
                {
                    item.Value.PurgeBy(resultType);
                }
            }
        }
    }
}
