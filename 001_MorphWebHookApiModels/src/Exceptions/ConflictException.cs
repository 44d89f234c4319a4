/*
 * A 409 exception whose null message is replaced by a default text asking the caller to try again
 * later.
 */
using System.Net;

namespace Morph.WebHook.ApiModels.Exceptions
{
    public class ConflictException : HttpApiException
    {
        public ConflictException()
            : base (HttpStatusCode.Conflict)
        {
        }

        public ConflictException(string message)
            : base(HttpStatusCode.Conflict, message ?? "Resource is currently being updated by another process. Please try again later.") { }
    }
}
