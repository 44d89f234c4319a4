using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    public sealed partial class WorkflowErrorResponseXmlFormatter
    {
        /// <summary>
        /// The renderer picks this formatter by SupportedType, so the data is always of that type.
        /// </summary>
        FSharpOption<RenderedErrorResponse> IErrorFormatter.Format(ApiServerErrorResponseData data) => Format((WorkflowErrorResponseData)data);
    }
}
