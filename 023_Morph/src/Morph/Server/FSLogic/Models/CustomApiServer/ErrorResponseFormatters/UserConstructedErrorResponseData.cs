using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    /// <summary>
    /// Error response data for an error the workflow itself put together from its own code and message.
    /// </summary>
    [Serializable]
    public sealed class UserConstructedErrorResponseData : ApiServerErrorResponseData
    {
        public UserConstructedErrorResponseData(string code, string message)
        {
            this.code = code;
            this.message = message;
        }
    }
}
