using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    /// <summary>
    /// Error response data for a configuration fault: an unknown endpoint, a bad request or a failed authentication.
    /// </summary>
    [Serializable]
    public sealed class ApiServerConfigurationErrorResponseData : ApiServerErrorResponseData, IConfigurationError
    {
        public ApiServerConfigurationErrorResponseData(string code, string message)
        {
            this.code = code;
            this.message = message;
        }
    }
}
