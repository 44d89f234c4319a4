using System;

using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    /// <summary>
    /// Defines how to form a JSON-friendly object
    /// </summary>
    public interface IErrorFormatter
    {
        /// <summary>
        /// None when this formatter produces no response for the data.
        /// </summary>
        FSharpOption<RenderedErrorResponse> Format(ApiServerErrorResponseData data);
        Type SupportedType { get; }
    }
}
