using System;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// A request to a custom API server ended; the transaction record goes to the request samples
    /// and metrics.
    /// </summary>
    [Serializable]
    public class CustomApiServerTransactionOccuredEvent : SystemEventBase
    {
        public CustomApiServerTransactionOccuredEvent(ApiServerTransaction apiTransaction)
        {
            this.ApiTransaction = apiTransaction ?? throw new ArgumentNullException(nameof(apiTransaction));
        }

        public ApiServerTransaction ApiTransaction { get; }
    }
}
