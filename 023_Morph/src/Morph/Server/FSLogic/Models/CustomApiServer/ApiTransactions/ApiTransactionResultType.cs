using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions
{
    /// <summary>
    /// Defines API handling outcome determined by a query handling logic
    /// </summary>
    [Serializable]
    public enum ApiTransactionResultType
    {
        /// <summary>
        /// No explicit values: Succeeded is 0, so the default means succeeded.
        /// </summary>
        Succeeded,
        Failed,
        Cancelled,
        Suppressed
    }
}
