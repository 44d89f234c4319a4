/*
 * Pairs a request payload of one type with a result type carried by AwaitableCommandBase, and adds
 * the initiator context and cancellation token. The constructor stores the three values unchecked,
 * and read-only properties return them.
 */
using System;
using System.Threading;

using Morph.Server.FSLogic.Events;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Represents a generic awaitable command using a divergent request type
    /// </summary>
    [Serializable]
    public class AwaitableRequest<TResultData, TRequestData> : AwaitableCommandBase<TResultData>
    {
        internal TRequestData request;

        internal InitiatorContext initiatorContext;

        internal CancellationToken cancellationToken;

        /// <summary>
        /// Leaves every field at its default: a null context, a default request and a token equal
        /// to CancellationToken.None, which never signals cancellation.
        /// </summary>
        public AwaitableRequest()
        {
        }

        public AwaitableRequest(InitiatorContext initiatorContext, TRequestData request, CancellationToken cancellationToken)
        {
            this.initiatorContext = initiatorContext;
            this.request = request;
            this.cancellationToken = cancellationToken;
        }

        public InitiatorContext InitiatorContext => initiatorContext;

        public TRequestData Request => request;

        public CancellationToken CancellationToken => cancellationToken;
    }
}
