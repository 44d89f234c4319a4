/*
 * Top level of the transaction sample store. It keys one by-method store on each endpoint id,
 * which gives the path endpoint, then HTTP method, then result type, then circular buffer. Push
 * silently drops transactions that have no endpoint definition. Queries and purges for an unknown
 * endpoint return an empty array or do nothing. MassPurge empties one result type across all
 * endpoints and methods, while Delete discards an endpoint's whole tree.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;
using System;
using System.Collections.Concurrent;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions
{
    public class ApiServerModuleRequestSamples : IApiServerModuleRequestSamples
    {
        private ConcurrentDictionary<ApiEndpointId, ApiServerEndpointTransactionsByHttpMethod> _moduleRequests
            = new ConcurrentDictionary<ApiEndpointId, ApiServerEndpointTransactionsByHttpMethod>();

        public void Push(ApiServerTransaction transaction)
        {
            if (transaction == null) throw new ArgumentNullException(nameof(transaction));
            // Without an endpoint definition there is no id to key on, so the transaction is
            // ignored rather than rejected.
            if (transaction.ApiEndpointDefinition.IsNone())
            {
                return;
            }

            _moduleRequests
                .AddOrUpdate(
                    key: transaction.ApiEndpointDefinition.Value.EndpointId,
                    addValueFactory: a => new ApiServerEndpointTransactionsByHttpMethod(),
                    updateValueFactory: (state, resultRequest) => resultRequest)
                .Push(transaction);
        }

        public ApiServerTransaction[] GetAllBy(ApiEndpointId apiEndpointId, ApiTransactionResultType resultType, FSharpOption<string> httpMethod)
        {
            if (_moduleRequests.TryGetValue(apiEndpointId, out ApiServerEndpointTransactionsByHttpMethod moduleResult))
            {
                return moduleResult.GetAllBy(resultType, httpMethod);
            }

            return new ApiServerTransaction[0];
        }

        public void Purge(ApiEndpointId apiEndpointId, ApiTransactionResultType state, FSharpOption<string> httpMethod)
        {
            if (_moduleRequests.TryGetValue(apiEndpointId, out ApiServerEndpointTransactionsByHttpMethod result))
            {
                result.Purge(state, httpMethod);
            }
        }

        public void MassPurge(ApiTransactionResultType resultType)
        {
            foreach (var item in _moduleRequests)
            {
                // None selects every HTTP method of the endpoint.
                item.Value.Purge(resultType, FSharpOption<string>.None);
            }
        }

        public void Delete(ApiEndpointId apiEndpointId)
        {
            // Removing an absent id is a no-op.
            _moduleRequests.TryRemove(apiEndpointId, out _);
        }
    }
}
