/*
 * Base shape of API error bodies; ErrorType holds one of the constant names declared here, and
 * subclasses set it in their constructors.
 */
namespace Morph.WebHook.ApiModels
{
    public class BaseApiErrorResponse
    {
        /// <summary>
        /// Each constant's value equals its own name through nameof.
        /// </summary>
        public const string ValidationError = nameof(ValidationError);
        public const string ServerError = nameof(ServerError);
        public const string BaseError = nameof(BaseError);
        public const string RateLimitError = nameof(RateLimitError);
        public const string PreconditionFailed = nameof(PreconditionFailed);

        public string ErrorType { get; set; }
        public string ExceptionType { get; set; }
        public string Message { get; set; }
    }

}
