/*
 * Renders execution error data as a JSON error body by copying its code and message into
 * ApiServerErrorJsonData, wrapping that in ErrorJsonEnvelope, serializing with Json.NET, and
 * always returning Some with a UTF-8 JSON content type.
 */
using System;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    [Serializable]
    public sealed partial class ApiServerExecutionErrorResponseJsonFormatter : IErrorFormatter
    {
        Type IErrorFormatter.SupportedType => typeof(ApiServerExecutionErrorResponseData);

        public FSharpOption<RenderedErrorResponse> Format(ApiServerExecutionErrorResponseData data)
        {
            var ej = new ApiServerErrorJsonData
            {
                code    = data.code,
                message = data.message
            };

            var content = JsonConvert.SerializeObject(new ErrorJsonEnvelope(ej));

            return FSharpOption<RenderedErrorResponse>.Some(new RenderedErrorResponse(content.ToString(), "application/json; charset=utf-8"));
        }
    }
}
