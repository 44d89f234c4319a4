/*
 * Precondition-failed error body that carries a gateway error code both as an enum and as a
 * string.
 */
namespace Morph.WebHook.ApiModels
{
    public class PreconditionFailedErrorResponse: BaseApiErrorResponse
    {
        public PreconditionFailedErrorResponse()
        {
            ErrorType = PreconditionFailed;
        }

        public GatewayErrorCode ErrorCode { get; set; }
        public string ErrorCodeAsString { get; set; }
    }
}
