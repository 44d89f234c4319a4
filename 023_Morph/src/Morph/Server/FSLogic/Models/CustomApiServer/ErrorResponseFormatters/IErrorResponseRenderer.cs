using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    /// <summary>
    /// Defines rendering of an error response according to error handling options
    /// </summary>
    public interface IErrorResponseRenderer
    {
        /// <summary>
        /// None when no error response is rendered under the given options.
        /// </summary>
        FSharpOption<RenderedErrorResponse> Render(ApiServerErrorResponseData data, CustomApiErrorHandlingOptions options);
    }
}
