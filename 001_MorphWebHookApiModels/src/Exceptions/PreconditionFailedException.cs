/*
 * A 412 exception that carries a GatewayErrorCode and that code's name as a string. It is built
 * either from a code and a reason or from a PreconditionFailedErrorResponse, whose message, code
 * and code string are copied as they are.
 */
using System;
using System.Net;

namespace Morph.WebHook.ApiModels.Exceptions
{
    public class PreconditionFailedException : HttpApiException
    {
        public const string ETagMessage = "ETag doesn't match";

        public PreconditionFailedException(GatewayErrorCode errorCode, string reason)
            : base(HttpStatusCode.PreconditionFailed, reason)
        {
            ErrorCode = errorCode;
            ErrorCodeAsString = errorCode.ToString();
        }

        public PreconditionFailedException(PreconditionFailedErrorResponse errorResponse)
            : base(HttpStatusCode.PreconditionFailed, errorResponse.Message)
        {
            ErrorCodeAsString = errorResponse.ErrorCodeAsString;
            ErrorCode = errorResponse.ErrorCode;
        }

        public GatewayErrorCode ErrorCode { get; set; }

        public string ErrorCodeAsString { get; set; }

        public GatewayErrorCode KnownErrorCode()
        {
            // Codes outside the enum's defined values, such as 9999, are reported as Unknown,
            // while ErrorCodeAsString keeps whatever text was copied.
            if (!Enum.IsDefined(typeof(GatewayErrorCode), ErrorCode)) return GatewayErrorCode.Unknown;
            return ErrorCode;
        }
    }
}
