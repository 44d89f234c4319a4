/*
 * Keeps one circular buffer of transactions per result type and routes each transaction by its
 * Result. Buffers are created on the first push for a result type. Reading an unseen result type
 * returns an empty array, and purging it does nothing.
 */
using System;
using System.Collections.Concurrent;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions
{
    public class ApiServerEndpointTransactionsByResultType
    {
        private ConcurrentDictionary<ApiTransactionResultType, ApiTransactionsCircularBuffer<ApiServerTransaction>> _requestsDict
            = new ConcurrentDictionary<ApiTransactionResultType, ApiTransactionsCircularBuffer<ApiServerTransaction>>();

        public void Push(ApiServerTransaction request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            // The identity update returns the existing buffer, so this is get-or-add followed by a
            // push into that buffer.
            _requestsDict
                .AddOrUpdate(
                    key: request.Result,
                    addValueFactory: a => new ApiTransactionsCircularBuffer<ApiServerTransaction>(),
                    updateValueFactory: (state, resultRequest) => resultRequest)
                .Push(request);
        }

        public ApiServerTransaction[] GetAllBy(ApiTransactionResultType resultType)
        {
            if (_requestsDict.TryGetValue(resultType, out ApiTransactionsCircularBuffer<ApiServerTransaction> result))
            {
                return result.GetAll();
            }

            return new ApiServerTransaction[0];
        }

        /// <summary>
        /// Empties the buffer but leaves it registered, so later pushes reuse it.
        /// </summary>
        public void PurgeBy(ApiTransactionResultType state)
        {
            if (_requestsDict.TryGetValue(state, out ApiTransactionsCircularBuffer<ApiServerTransaction> item))
            {
                item.Purge();
            }
        }
    }
}
