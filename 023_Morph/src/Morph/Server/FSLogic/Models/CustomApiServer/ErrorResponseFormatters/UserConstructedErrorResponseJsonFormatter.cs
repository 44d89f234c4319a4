/*
 * Renders user-constructed error data as JSON. The code and message go into
 * CustomUserErrorJsonData, which is then wrapped in ErrorJsonEnvelope and serialized with
 * Json.NET. The result is always Some with a UTF-8 JSON content type.
 */
using System;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    [Serializable]
    public sealed partial class UserConstructedErrorResponseJsonFormatter : IErrorFormatter
    {
        Type IErrorFormatter.SupportedType => typeof(UserConstructedErrorResponseData);

        public FSharpOption<RenderedErrorResponse> Format(UserConstructedErrorResponseData data)
        {
            var ej = new CustomUserErrorJsonData
            {
                code    = data.code,
                message = data.message
            };

            var content = JsonConvert.SerializeObject(new ErrorJsonEnvelope(ej));

            return FSharpOption<RenderedErrorResponse>.Some(new RenderedErrorResponse(content.ToString(), "application/json; charset=utf-8"));
        }
    }
}
