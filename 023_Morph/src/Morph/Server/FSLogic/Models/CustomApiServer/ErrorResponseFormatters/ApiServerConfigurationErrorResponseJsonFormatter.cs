/*
 * Renders configuration error data as a JSON error body: the code and message are copied into
 * ApiServerErrorJsonData, wrapped in ErrorJsonEnvelope, serialized with Json.NET, and always
 * returned as Some with a UTF-8 JSON content type.
 */
using System;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    [Serializable]
    public sealed partial class ApiServerConfigurationErrorResponseJsonFormatter : IErrorFormatter
    {
        Type IErrorFormatter.SupportedType => typeof(ApiServerConfigurationErrorResponseData);

        public FSharpOption<RenderedErrorResponse> Format(ApiServerConfigurationErrorResponseData data)
        {
            var ej = new ApiServerErrorJsonData
            {
                code    = data.code,
                message = data.message
            };

            // Wrapping in ErrorJsonEnvelope puts the code and message one level inside the
            // serialized object.
            var content = JsonConvert.SerializeObject(new ErrorJsonEnvelope(ej));

            return FSharpOption<RenderedErrorResponse>.Some(new RenderedErrorResponse(content.ToString(), "application/json; charset=utf-8"));
        }
    }
}
