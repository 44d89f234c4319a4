/*
 * Names the kinds of error a response can report, as string constants.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.WebHook.ApiModels
{
    public class ErrorResponseType
    {
        /// <summary>
        /// Using nameof makes each value equal its own member name, for example "ValidationError".
        /// </summary>
        public const string ValidationError = nameof(ValidationError);
        public const string ServerError = nameof(ServerError);
        public const string BaseError = nameof(BaseError);
        public const string RateLimitError = nameof(RateLimitError);
    }
}
