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
        Suppressed,

        /// <summary>A request refused for what the caller sent; the metrics count it as a failure beside ServerError.</summary>
        BadRequest,

        /// <summary>The names the API server services and hubs give the same outcomes.</summary>
        Success = Succeeded,
        SUCCESSFULL = Succeeded,
        Ok = Succeeded,
        Failure = Failed,
        FAILED = Failed,
        Error = Failed,
        ServerError = Failed,
        RequestUnhandledException = Failed
    }
}
