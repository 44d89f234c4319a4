/*
 * A 401 exception that, when given no message, uses the status name "Unauthorized" as its text.
 */
using System.Net;

namespace Morph.WebHook.ApiModels.Exceptions
{
    public class UnauthorizedException : HttpApiException
    {
        public UnauthorizedException()
            : base(HttpStatusCode.Unauthorized, HttpStatusCode.Unauthorized.ToString())
        {

        }

        public UnauthorizedException(string message)
            : base(HttpStatusCode.Unauthorized, message) { }
    }
}
