using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    /// <summary>
    /// Error response data for an exception or a missing file while the server executes a request.
    /// </summary>
    [Serializable]
    public sealed class ApiServerExecutionErrorResponseData : ApiServerErrorResponseData
    {
        public ApiServerExecutionErrorResponseData(string code, string message)
        {
            this.code = code;
            this.message = message;
        }
    }
}
