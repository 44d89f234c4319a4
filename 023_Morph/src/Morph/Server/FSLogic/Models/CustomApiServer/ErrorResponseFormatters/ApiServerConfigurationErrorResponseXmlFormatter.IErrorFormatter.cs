using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    public sealed partial class ApiServerConfigurationErrorResponseXmlFormatter
    {
        /// <summary>
        /// Only the shared Error root with Code and Message.
        /// </summary>
        FSharpOption<RenderedErrorResponse> IErrorFormatter.Format(ApiServerErrorResponseData data) => Finalize(GenericFormat(data));
    }
}
